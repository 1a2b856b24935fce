using IxnoTo.EltaNix.Common.Extensions;
using IxnoTo.EltaNix.Services.Database;
using IxnoTo.EltaNix.Services;
using System;
using System.Collections.Generic;
using IxnoTo.EltaNix.Common.Utilities;
using Splat;

namespace IxnoTo.EltaNix.Models.Clients
{
    /// <summary>
    /// A CarePlan represents an options available to be assigned to admission.  This is also 
    /// known as the pool of Care Plans.
    /// </summary>
    public class CarePlan : ICarePlan
    {
        /// <summary>
        /// This is filled on the first read of StandardTasks and never reset, so later database
        /// changes are not seen by this instance.
        /// </summary>
        private List<ICarePlanTask> _Tasks;

        public bool SelectAllClientsOnStart { get; set; } = true;

        public CarePlan() { }

        private Guid _Id = Guid.NewGuid();

        [Newtonsoft.Json.JsonIgnore, SQLite.PrimaryKey]
        public Guid Id
        {
            get { return _Id; }
            set { _Id = value; }
        }

        /// <summary>
        /// The unique identifier for the database
        /// </summary>
        [SQLite.Indexed]
        public int EnterpriseUID { get; set; }

        /// <summary>
        /// The foreign key for the admission client treatment plan.
        /// </summary>
        [SQLite.Indexed]
        public int CarePlanUID { get; set; }

        /// <summary>
        /// The human readable Description of the Care Plan
        /// </summary>
        public string Description { get; set; }

        public string CareSummary { get; set; }

        [SQLite.Ignore, Newtonsoft.Json.JsonIgnore]
        public bool HasCareSummary
        {
            get
            {
                return !String.IsNullOrWhiteSpace(this.CareSummary);
            }
        }

        /// <summary>
        /// Disciplines which are allowed to use this Care Plan -- separated by commas
        /// </summary>
        public string Disciplines { get; set; }

        /// <summary>
        /// The status of the care plan as an admissin.  Inactive means that the care plan is not active and 
        /// can't be used to create or modify an admission.  Active means that it can be used to create or
        /// modify an admission.
        /// </summary>
        public short Status { get; set; }

        /// <summary>
        /// A care plan is specific to an admission type.  This is the numeric value of the admission type 
        /// database primary key.
        /// </summary>
        public int AdmissionType { get; set; }

        /// <summary>
        /// Controls if the mobile app should require time and mileage to be tracked for services covered by this
        /// admissin care plan.
        /// </summary>
        public bool ShouldTrackTravelTime { get; set; }

        /// <summary>
        /// Controls if the mobile app should require mileage to be tracked for services covered by this
        /// admissin care plan.
        /// </summary>
        public bool ShouldTrackMileage { get; set; }

        /// <summary>
        /// Controls if a client is required to provide signature in order to complete the visit record.
        /// </summary>
        public bool ClientSignatureRequired { get; set; }

        /// <summary>
        /// Controls if an employee is required to sign the visit record.  The employee signs automatically.
        /// </summary>
        public bool WorkerSignatureRequired { get; set; }

        public bool RequireSchedule { get; set; }

        public TaskNoteRequirementOptions TaskNoteRequirement { get; set; }

        public VisitNoteRequirementOptions VisitNoteRequirement { get; set; }

        /// <summary>
        /// Abbreviation for admission type in the database
        /// </summary>
        public string AdmissionTypeAbbreviation { get; set; }

        public CarePlanTypes CarePlanType { get; set; }

        /// <summary>
        /// One Instance of this class is created for each Service UID in the database.  The generation of 
        /// the list of services is built by a different API and copied to this field.  There is no database
        /// relationship between Care Plns and Care Plan Services.
        /// </summary>
        public string ServiceUIDList { get; set; }

        private List<int> _ServiceUIDs = null;

        [SQLite.Ignore, Newtonsoft.Json.JsonIgnore]
        public List<int> ServiceUIDs
        {
            get
            {
                // This is parsed only once, so changing ServiceUIDList afterwards does not update
                // the list. Example: "12,7" gives [12, 7]. Duplicates are kept. An empty or
                // non-numeric entry, such as the one in "1,,2", makes Convert.ToInt32 throw.
                if (_ServiceUIDs == null)
                {
                    _ServiceUIDs = new List<int>();

                    if (!string.IsNullOrWhiteSpace(this.ServiceUIDList))
                    {
                        foreach (var item in this.ServiceUIDList.Split(','))
                        {
                            _ServiceUIDs.Add(Convert.ToInt32(item));
                        }
                    }
                }

                return _ServiceUIDs;
            }
        }

        public List<ICarePlanTask> StandardTasks
        {
            get
            {
                if (_Tasks == null)
                {
                    _Tasks = new List<ICarePlanTask>();

                    // This requires both services to be registered with the Splat locator and a
                    // signed-in current user.
                    var database = Splat.Locator.Current.GetService<IDatabaseConnection>();
                    var authentication = Splat.Locator.Current.GetService<IAuthenticationService>();
                    var user = authentication.CurrentUser;

                    // Tasks are filtered by the signed-in user's EnterpriseUID, not by this plan's
                    // EnterpriseUID.
                    foreach (CarePlanTask item in CarePlanTaskFactory.GetForCarePlanUID(database, user.EnterpriseUID, this.CarePlanUID))
                    {
                        _Tasks.Add(item);
                    }
                }

                return _Tasks;
            }
        }

        /// <summary>
        /// This is set temporarily so that it can be copied to an admission care plan clone record.  The 
        /// foreign key constraints are set by the code, not the database.
        /// </summary>
        [SQLite.Ignore, Newtonsoft.Json.JsonIgnore]
        public Guid AdmissionID { get; set; }

        [SQLite.Ignore, Newtonsoft.Json.JsonIgnore]
        public bool IsUpdated { get; set; }

        /// <summary>
        /// A pool plan always reports 0 here, and the setter discards any assigned value.
        /// </summary>
        [SQLite.Ignore, Newtonsoft.Json.JsonIgnore]
        public int AdmissionCarePlanUID { get { return 0; } set { } }

        [SQLite.Ignore, Newtonsoft.Json.JsonIgnore]
        public int AdmissionUID { get; set; }

        /// <summary>
        /// The start always reads as yesterday and the end always reads as null, so date checks see
        /// a plan that has begun and has no end. Both setters discard their values.
        /// </summary>
        [SQLite.Ignore, Newtonsoft.Json.JsonIgnore] public DateTime? StartDate { get { return DateTime.Today.AddDays(-1); } set { } }
        [SQLite.Ignore, Newtonsoft.Json.JsonIgnore] public DateTime? EndDate { get { return null; } set { } }

        public bool IsCDS { get; set; }

        public string TravelTimeLabel { get; set; }

        [SQLite.Ignore, Newtonsoft.Json.JsonIgnore]
        public bool ShowAvailableHours
        {
            // The row is hidden when no weekly limit (zero or less) is set.
            get { return AllowedHoursWeek > 0; }
        }

        [SQLite.Ignore, Newtonsoft.Json.JsonIgnore]
        public bool ShowAvailableHoursDay
        {
            get { return AllowedHoursDay > 0; }
        }

        [SQLite.Ignore, Newtonsoft.Json.JsonIgnore]
        public decimal CurrentHoursWorkedDay { get; set; }

        [SQLite.Ignore, Newtonsoft.Json.JsonIgnore]
        public decimal AllowedHoursDay { get; set; }

        [SQLite.Ignore, Newtonsoft.Json.JsonIgnore]
        public decimal CurrentHoursWorkedWeek { get; set; }

        [SQLite.Ignore, Newtonsoft.Json.JsonIgnore]
        public decimal AllowedHoursWeek { get; set; }

        [SQLite.Ignore, Newtonsoft.Json.JsonIgnore]
        public decimal AuthorizedHours { get; set; }

        [SQLite.Ignore, Newtonsoft.Json.JsonIgnore]
        public decimal AuthorizationUtilization { get; set; }

        [SQLite.Ignore, Newtonsoft.Json.JsonIgnore]
        public AuthorizationCheckStatus AuthorizationStatus { get; set; }

        /// <summary>
        /// The weekly limit is checked first, and the daily limit only when the week is not already
        /// over. A limit of zero or less means there is no limit. Reaching the limit exactly counts
        /// as over: 40 allowed and 40 worked returns true.
        /// </summary>
        public bool IsOverWorkedHours()
        {
            bool overWorked = false;

            if (this.AllowedHoursWeek > 0)
            {
                overWorked = this.CurrentHoursWorkedWeek >= this.AllowedHoursWeek;
            }

            if (!overWorked && this.AllowedHoursDay > 0)
            {
                overWorked = this.CurrentHoursWorkedDay >= this.AllowedHoursDay;
            }

            return overWorked;
        }

        /// <summary>
        /// Only Status 1 qualifies. A blank Disciplines allows any user. Otherwise one trimmed,
        /// case-sensitive match is enough: a plan with "RN, LPN" and a user with "LPN" is
        /// authorized. A user with no disciplines is refused when the plan lists any.
        /// </summary>
        public bool IsUserAuthorized(Account.CurrentUser user)
        {
            bool authorized = false;

            if (this.Status == 1)
            {
                if (String.IsNullOrWhiteSpace(this.Disciplines))
                {
                    authorized = true;
                }
                else
                {
                    string[] allowedDisciplines = this.Disciplines.Split(',');

                    if (!String.IsNullOrWhiteSpace(user.Disciplines))
                    {
                        foreach (string discipline in user.Disciplines.Split(','))
                        {
                            foreach (string carePlanDiscipline in allowedDisciplines)
                            {
                                if (discipline.Trim() == carePlanDiscipline.Trim())
                                {
                                    authorized = true;
                                    break;
                                }
                            }

                            if (authorized)
                            {
                                break;
                            }
                        }
                    }
                }
            }

            return authorized;
        }

        /// <summary>
        /// These fixed values satisfy ICarePlan for pool plans, which carry no authorization data.
        /// </summary>
        [SQLite.Ignore, Newtonsoft.Json.JsonIgnore]
        public bool HoursNotCloseToEnd => true;

        [SQLite.Ignore, Newtonsoft.Json.JsonIgnore]
        public string AllowedHoursDescription => "";

        [SQLite.Ignore, Newtonsoft.Json.JsonIgnore]
        public string EffectiveDates => "";

        [SQLite.Ignore, Newtonsoft.Json.JsonIgnore]
        public bool ShowStartButton => true;
    }
}
