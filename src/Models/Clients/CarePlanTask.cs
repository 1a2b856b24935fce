using System;

namespace IxnoTo.EltaNix.Models.Clients
{
    /// <summary>
    /// Defines a common set of services and tasks which may be used to generate a care plan for a client.
    /// </summary>
    public class CarePlanTask : ICarePlanTask
    {
        public CarePlanTask() { }

        /// <summary>
        /// Each new instance gets its own key before insert; rows loaded from the database replace
        /// it through the setter.
        /// </summary>
        private Guid _Id = Guid.NewGuid();

        /// <summary>
        /// Excluded from JSON, so a deserialized task gets a freshly generated key rather than one
        /// from the payload.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore, SQLite.PrimaryKey]
        public Guid Id
        {
            get { return _Id; }
            set { _Id = value; }
        }

        /// <summary>
        /// Unique identifier for the database
        /// </summary>
        public int CarePlanTaskUID { get; set; }

        /// <summary>
        /// Unique identifier for the database
        /// </summary>
        [SQLite.Indexed]
        public int EnterpriseUID { get; set; }

        /// <summary>
        /// The foreign key for the admission client care plan.
        /// </summary>
        [SQLite.Indexed]
        public int CarePlanUID { get; set; }

        /// <summary>
        /// TaskCodeUID is the same thing as a service UID.  It's a foreign key to indicate what service this 
        /// task is related to.
        /// </summary>
        public int TaskCodeUID { get; set; }

        /// <summary>
        /// When the care plan is made up of multiple services and tasks, we'll need to determine in what
        /// order they appear on the care plan so that they may be sequenced.
        /// </summary>
        public short Ordinal { get; set; }

        public AuthorizationSummary.TimePeriods DefaultTimePeriod { get; set; }

        public AuthorizationSummary.UnitTypes DefaultFrequencyUOM { get; set; }

        /// <summary>
        /// Human readable description of the service
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// As of 4.5 Some services require that a value be associated to the service like time and mileage for travel.
        /// </summary>
        public bool IsValueRequired { get; set; }

        public AdmissionCarePlanTask.TaskTypes TaskType { get; set; }

        public string Mask { get; set; } // Formatting for the number

        public decimal MinValue { get; set; }      // Minimum value of the number     

        public decimal MaxValue { get; set; }      // Maximum value of the number

        public short Scale { get; set; }           // Number of digits to the right of the decimal

        public short MaxLength { get; set; }       // Length for text entries, including for things like e-mail, phone and SSN

        public short MinLength { get; set; }       // Length for text entries, including for things like e-mail, phone and SSN

        public string TaskDetails { get; set; }

        /// <summary>
        /// Always null; this type carries no notes of its own.
        /// </summary>
        public string Notes
        {
            get { return null; }
        }

        /// <summary>
        /// Neither stored nor serialized, so it reads 0 after any load.
        /// </summary>
        [SQLite.Ignore, Newtonsoft.Json.JsonIgnore]
        public decimal Frequency { get; set; }

        [Newtonsoft.Json.JsonIgnore, SQLite.Ignore]
        public string Summary
        {
            get { return this.Description; }
        }

        [Newtonsoft.Json.JsonIgnore, SQLite.Ignore]
        public string FrequencyAmount
        {
            // Always empty for this type, as is FrequencySummary.
            get { return ""; }
        }

        [Newtonsoft.Json.JsonIgnore, SQLite.Ignore]
        public string FrequencySummary
        {
            get { return ""; }
        }

        [SQLite.Ignore, Newtonsoft.Json.JsonIgnore]
        public bool IsUpdated { get; set; }

        /// <summary>
        /// Reads return the defaults and writes are discarded, so setting TimePeriod or
        /// FrequencyUOM through ICarePlanTask has no effect.
        /// </summary>
        [SQLite.Ignore, Newtonsoft.Json.JsonIgnore]
        AuthorizationSummary.TimePeriods ICarePlanTask.TimePeriod { get { return this.DefaultTimePeriod; } set { } }

        [SQLite.Ignore, Newtonsoft.Json.JsonIgnore]
        AuthorizationSummary.UnitTypes ICarePlanTask.FrequencyUOM { get { return this.DefaultFrequencyUOM; } set { } }

        /// <summary>
        /// Never overridden here, which is why Summary simply returns Description.
        /// </summary>
        [SQLite.Ignore, Newtonsoft.Json.JsonIgnore]
        public bool IsDescriptionOverride { get { return false; } }

        [SQLite.Ignore, Newtonsoft.Json.JsonIgnore]
        public string DescriptionOverride { get { return ""; } }
    }
}
