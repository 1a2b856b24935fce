/*
 * Describes one authorization line for a care plan: its allowed amount, the balance left, and the
 * time period and unit code. It turns these into display text: unit names, a "units per period"
 * phrase and amounts formatted with thousands separators.
 */
using IxnoTo.EltaNix.Models.Clients;

namespace IxnoTo.EltaNix.Common.Utilities
{
    public class AuthorizationUtilizationSummary
    {
        public string Key { get; set; }
        public int CarePlanUID { get; set; }
        public string AdmissionType { get; set; }
        public string UnitOfMeasure { get; set; }
        public string TimePeriod { get; set; }
        public decimal AllowedHours { get; set; }
        public decimal Balance { get; set; }

        public string TimePeriodLongDescription => AuthorizationUtilization.GetTimePeriodLongDescription(TimePeriod);

        public string UnitOfMeasureDescription
        {
            get
            {
                var uom = "Units";
                // Null is mapped to "", so a null code falls through to the default "Units", like
                // any other unlisted code.
                switch (UnitOfMeasure ?? "")
                {
                    case "HR":
                        uom = "Hours";
                        break;
                    case "OC":
                        uom = "Occurences";
                        break;
                    case "BU":
                        uom = "Billing Units";
                        break;
                    case "DY":
                        uom = "Days";
                        break;
                }
                return uom;
            }
        }

        public string LongUnitOfMeasureDescription => UnitOfMeasureDescription + " per " + TimePeriodLongDescription;

        /// <summary>
        /// The pattern gives two decimals and group separators: 1234.5 becomes 1,234.50 and 0
        /// becomes 0.00.
        /// </summary>
        public string FormattedAllowedUnits => AllowedHours.ToString($"###,##0.00");

        public string FormattedBalanceUnits => Balance.ToString($"###,##0.00");
    }
}
