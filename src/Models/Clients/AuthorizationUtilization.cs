/*
 * Holds one authorization utilization record for a client's service: allowed, actual and balance
 * quantities over date ranges. Display properties turn short codes into words. When the unit code
 * is "BU" and BillingUnitsPerServiceUnit is positive, they divide the quantities by that factor
 * and label them "HR". AuthDescription and BalanceDescription combine these converted values and
 * are marked Ignore, so they are computed and never stored.
 */
using System;
using SQLite;
using Newtonsoft.Json;

namespace IxnoTo.EltaNix.Models.Clients
{
    /// <summary>
    /// Authorization utilization for the client.
    /// </summary>
    public class AuthorizationUtilization
    {
        /// <summary>
        /// Each new instance gets a fresh Guid, which the setter can overwrite.
        /// </summary>
        private Guid _Id = Guid.NewGuid();

        /// <summary>
        /// Id is JsonIgnore, so serialized payloads carry no key and deserialized objects keep the
        /// generated one.
        /// </summary>
        [JsonIgnore, PrimaryKey]
        public Guid Id
        {
            get { return _Id; }
            set { _Id = value; }
        }

        public int ClientUID { get; set; }

        public int AdmissionUID { get; set; }

        public int ServiceUID { get; set; }

        public string TimePeriodDescription { get; set; }

        public string UnitOfMeasureDescription { get; set; }

        public decimal ActualUnits { get; set; }

        public decimal BalanceUnits { get; set; }

        public decimal QtyAllowed { get; set; }

        public DateTime DtlBegDate { get; set; }

        public DateTime DtlEndDate { get; set; }

        public DateTime StartDate { get; set; }

        public DateTime EndDate { get; set; }

        public decimal BillingUnitsPerServiceUnit { get; set; }

        public string ServiceAbbreviation { get; set; }

        public string ServiceDescription { get; set; }

        public int EnterpriseUID { get; set; }

        /// <summary>
        /// IsUpdated is neither stored nor serialized.
        /// </summary>
        [JsonIgnore, Ignore]
        public bool IsUpdated { get; set; }                

        [Ignore]
        public string TranslatedAllowedHoursFormatted
        {
            get
            {
                // The format always shows two decimals with group separators, e.g. 1234.5 becomes
                // "1,234.50"; the separators depend on the current culture.
                return TranslatedAllowedHours.ToString("###,##0.00");
            }
        }

        // Get long description for each short code for different time period
        public static string GetTimePeriodLongDescription(string timePeriod)
        {
            string timePeriodLongDescription = null;
            // A null code is coalesced to "" only for the switch. The default branch then returns
            // the original argument, so null gives null and unknown codes such as "YR" pass
            // through unchanged.
            switch (timePeriod ?? "")
            {
                case "MO":
                    timePeriodLongDescription = "Month";
                    break;
                case "DY":
                    timePeriodLongDescription = "Day";
                    break;
                case "WK":
                    timePeriodLongDescription = "Week";
                    break;
                default:
                    timePeriodLongDescription = timePeriod;
                    break;
            }
            return timePeriodLongDescription;
        }

        private string TimePeriodLongDescription
        {
            get { return GetTimePeriodLongDescription(TimePeriodDescription); }
        }

        public string GetLongUnitOfMeasureDescription(string uom)
        {
            string unitOfMeasureLongDescription = null;
            // There is no null coalescing here, but a switch on a null string falls to default, so
            // null is returned.
            switch (uom)
            {
                case "HR":
                    unitOfMeasureLongDescription = "Hours";
                    break;
                case "BU":
                    unitOfMeasureLongDescription = "Billing Units";
                    break;
                case "OC":
                    unitOfMeasureLongDescription = "Occurrence";
                    break;
                default:
                    unitOfMeasureLongDescription = uom;
                    break;
            }
            return unitOfMeasureLongDescription;
        }

        [Ignore]
        public string AuthDescription
        {
            get
            {
                // Example: QtyAllowed 40, unit "BU", 4 billing units per service unit, period "WK"
                // gives "Authorized: 10.00 Hours per Week".
                return "Authorized: " + TranslatedAllowedHours.ToString("###,##0.00") + " " + GetLongUnitOfMeasureDescription(TranslatedUnitOfMeasure) + " per " + TimePeriodLongDescription;
            }
        }

        [Ignore]
        public string BalanceDescription
        {
            get
            {
                // Uses the same converted unit label as AuthDescription. For example, a balance of
                // 6 "BU" at 4 per unit reads "Remaining: 1.50 Hours per ...".
                return "Remaining: " + TranslatedBalanceHoursFormatted + " " + GetLongUnitOfMeasureDescription(TranslatedUnitOfMeasure) + " per " + TimePeriodLongDescription;
            }
        }

        [Ignore]
        public decimal TranslatedAllowedHours
        {
            get
            {
                // Example: QtyAllowed 10 at 4 billing units per service unit gives 2.50. The
                // positive check keeps a zero factor from being divided by, and any other unit
                // returns the raw quantity.
                if ((BillingUnitsPerServiceUnit > 0) && (UnitOfMeasureDescription == "BU"))
                {
                    return Math.Round(QtyAllowed / BillingUnitsPerServiceUnit, 2);
                }
                else
                {
                    return QtyAllowed;
                }
            }
        }

        [Ignore]
        public string TranslatedBalanceHoursFormatted
        {
            get
            {
                return TranslatedBalanceHours.ToString("###,##0.00");
            }
        }

        [Ignore]
        public decimal TranslatedBalanceHours
        {
            get
            {
                // The same rule is applied to BalanceUnits, rounded to two places before any
                // formatting.
                if ((BillingUnitsPerServiceUnit > 0) && (UnitOfMeasureDescription == "BU"))
                {
                    return Math.Round(BalanceUnits / BillingUnitsPerServiceUnit, 2);
                }
                else
                {
                    return BalanceUnits;
                }
            }
        }

        [Ignore]
        public decimal TranslatedActualHours
        {
            get
            {
                if ((BillingUnitsPerServiceUnit > 0) && (UnitOfMeasureDescription == "BU"))
                {
                    // Same conversion for ActualUnits, e.g. 6 units at 4 per service unit gives
                    // 1.50.
                    return Math.Round(ActualUnits / BillingUnitsPerServiceUnit, 2);
                }
                else
                {
                    return ActualUnits;
                }
            }
        }

        [Ignore]
        public string TranslatedUnitOfMeasure
        {
            get
            {
                // This condition must match the three Translated quantity properties. Whenever
                // they divide, this reports "HR", which GetLongUnitOfMeasureDescription shows as
                // "Hours".
                if ((BillingUnitsPerServiceUnit > 0) && (UnitOfMeasureDescription == "BU"))
                {
                    return "HR";
                }
                else
                {
                    return UnitOfMeasureDescription;
                }
            }
        }
    }
}
