using IxnoTo.EltaNix.Common.Extensions;
using Newtonsoft.Json;
using SQLite;
using System;

namespace IxnoTo.EltaNix.Models.Clients
{
    /// <summary>
    /// Represents the allowed utilization for a summary for a client
    /// </summary>
    public class AuthorizationSummary
    {
        /// <summary>
        /// Values are persisted and serialized as their numbers, so existing members must keep
        /// their numbering.
        /// </summary>
        public enum TimePeriods : int
        {
            /// <summary>
            /// Time period is a single day (local rule)
            /// </summary>
            Day = 0,

            /// <summary>
            /// The weekly time period (May not be a Sunday - Saturday week)
            /// </summary>
            Week = 1,

            /// <summary>
            /// Time period is a month - could be a calendar month
            /// </summary>
            Month = 2,

            /// <summary>
            /// Only one instance of the occurrence is allowed for the admission
            /// </summary>
            Total = 3,

            /// <summary>
            /// Work in quarter hours
            /// </summary>
            Hour = 4,

            /// <summary>
            /// Single visit per day is allowed
            /// </summary>
            Visit = 5
        }

        public enum UnitTypes : int
        {
            /// <summary>
            /// Work in hours
            /// </summary>
            Hours = 0,

            /// <summary>
            /// Work counts occurrences
            /// </summary>
            Occurrence = 1,

            /// <summary>
            /// Work in billing units (quarter hour)
            /// </summary>
            BillingUnit = 2
        }

        [PrimaryKey]
        public Guid SyncID { get; set; }

        public int EnterpriseUID { get; set; }

        [Indexed]
        [JsonIgnore]
        public Guid AdmissionID { get; set; }

        public int AdmissionAuthorizationUID { get; set; }

        public int AdmissionAuthorizationServiceUID { get; set; }

        public int AdmissionAuthorizationDetailUID { get; set; }

        public int AdmissionUID { get; set; }

        public int ClientUID { get; set; }

        public DateTime? StartDate { get; set; }

        public DateTime? EndDate { get; set; }

        public int ServiceUID { get; set; }

        public string ServiceID { get; set; }

        public decimal Quantity { get; set; }

        public TimePeriods TimePeriod { get; set; }

        public UnitTypes UnitType { get; set; }

        [JsonIgnore, Ignore]
        public string TimePeriodDescription
        {
            get
            {
                // Shows the member name as-is, e.g. "Week", so renaming a member changes the
                // displayed text.
                return this.TimePeriod.ToString();
            }
        }

        [JsonIgnore, Ignore]
        public string UnitTypeDescription
        {
            get
            {
                // A unit value outside the three cases falls through to an empty description.
                string unitDescription = "";

                switch (this.UnitType)
                {
                    case UnitTypes.BillingUnit:
                        unitDescription = "Billing Unit(s)";
                        break;

                    case UnitTypes.Occurrence:
                        unitDescription = "Occurrence(s)";
                        break;

                    case UnitTypes.Hours:
                        unitDescription = "Hour(s)";
                        break;                        

                    default:
                        break;
                }

                return unitDescription;
            }
        }

        /// <summary>
        /// Delete flag is used to mark the summary for deletion from the database.  A primary key
        /// is required in SQL Lite so we need to have something to keep track of this.
        /// </summary>
        [Ignore]
        public bool Delete { get; set; }

        /// <summary>
        /// Like Delete, this is not a column, so it lives only in memory and is false again
        /// whenever the row is read back.
        /// </summary>
        [Ignore]
        public bool Changed { get; set; }

        [JsonIgnore, Ignore]
        public string Summary
        {
            get
            {
                string quantity = "";
                decimal actualQuantity = this.Quantity;

                // Translate units into hours when the type is billing unit
                if (this.UnitType == UnitTypes.BillingUnit)
                {
                    // Four billing units make one hour: 10 units give 2.5 and 8 units give 2.
                    actualQuantity = this.Quantity / 4.0m;
                }

                // Whole values print without decimals, e.g. 2 gives "2". Others get two decimals
                // with grouping in the current culture, e.g. 1234.5 gives "1,234.50".
                // Convert.ToInt32 throws for whole values beyond the int range.
                if (actualQuantity == Math.Round(actualQuantity, 0))
                {
                    quantity = Convert.ToInt32(actualQuantity).ToString();
                }
                else
                {
                    quantity = actualQuantity.ToString("###,##0.00");
                }
                
                // Billing units were converted to hours above, so the label must say Hour(s)
                // rather than UnitTypeDescription. For example, this gives "SN 2.5 Hour(s) per
                // Week ", including the trailing space.
                if (this.UnitType == UnitTypes.BillingUnit)
                {
                    return String.Format("{0} {1} {2} per {3} ", this.ServiceID, quantity, "Hour(s)", this.TimePeriodDescription);
                }
                else
                {
                    return String.Format("{0} {1} {2} per {3} ", this.ServiceID, quantity, this.UnitTypeDescription, this.TimePeriodDescription);
                }
            }
        }

        [JsonIgnore, Ignore]
        public string SummaryWithoutService
        {
            get
            {
                string quantity = "";
                // Repeats the conversion and formatting in Summary; the two must change together
                // or they will show different numbers.
                decimal actualQuantity = this.Quantity;

                // Translate units into hours when the type is billing unit
                if (this.UnitType == UnitTypes.BillingUnit)
                {
                    actualQuantity = this.Quantity / 4.0m;
                }

                if (actualQuantity == Math.Round(actualQuantity, 0))
                {
                    quantity = Convert.ToInt32(actualQuantity).ToString();
                }
                else
                {
                    quantity = actualQuantity.ToString("###,##0.00");
                }

                if (this.UnitType == UnitTypes.BillingUnit)
                {
                    // Same text as Summary minus the service ID, e.g. "2.5 Hour(s) per Week ".
                    return quantity + " " + "Hour(s)" + " per " + this.TimePeriodDescription + " ";
                }
                else
                {
                    return String.Format("{0} {1} per {2} ", quantity, this.UnitTypeDescription, this.TimePeriodDescription);
                }
            }
        }
    }
}
