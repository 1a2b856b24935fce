/*
 * Models one worker visit to a client, stored as a SQLite row and sent as JSON. It keeps clock-in
 * and clock-out times in three forms: local VisitStart/VisitEnd, UTC tick counts, and hand-entered
 * modified times. Durations, display strings, signature rules and status icons are all worked out
 * from these times. Related records are fetched lazily through factories, using the database
 * connection from the Splat locator, and held in private caches. These include addresses, the
 * admission care plan and its goals, task codes, group clients and the schedule item.
 * InitializeClient should run before InitializeTaskCodes because it sets IsGroup, and VisitStart
 * must be set before task utilization is read. The exception flags, modification toggles, EVVState
 * and the lazy loaders raise property-change notifications so bound views refresh.
 */
using IxnoTo.EltaNix.Models.Clients;
using IxnoTo.EltaNix.Models.Scheduling;
using IxnoTo.EltaNix.Services.Database;
using Newtonsoft.Json;
using SQLite;
using Splat;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using static IxnoTo.EltaNix.Models.Visits.Visit;

namespace IxnoTo.EltaNix.Models.Visits
{
    /// <summary>
    /// Persisted entity keyed by Id; properties marked [Ignore] are not stored as SQLite columns,
    /// and those also marked [JsonIgnore] are left out of the JSON as well.
    /// </summary>
    public class Visit : BaseEntityModel
    {
        /// <summary>
        /// Completion codes made by pairing payable or nonpayable with billable or not billable.
        /// </summary>
        public const int STATUS_COMPLETE_PAYABLE = 1;
        public const int STATUS_COMPLETE_NONPAYABLE = 2;
        public const int STATUS_COMPLETE_PAYABLE_NOT_BILLABLE = 3;
        public const int STATUS_COMPLETE_NONPAYABLE_NOT_BILLABLE = 4;

        /// <summary>
        /// Resolved from the Splat locator on every access rather than cached, so it always
        /// reflects the currently registered connection.
        /// </summary>
        private IDatabaseConnection db => Locator.Current.GetService<IDatabaseConnection>();
        /// <summary>
        /// Primary key; the constructor assigns a new Guid, and any loader that sets Id afterward
        /// replaces it.
        /// </summary>
        [PrimaryKey]
        public Guid Id { get; set; }
        public int EnterpriseUID { get; set; }
        public long VisitImportUID { get; set; }

        /// <summary>
        /// Local clock-in time; SetStartTime fills it from the UTC clock converted to local time.
        /// </summary>
        public DateTime? VisitStart { get; set; }
        /// <summary>
        /// The hand-entered start wins over the recorded one, e.g. VisitStart 09:00 with
        /// ModifiedStartTime 08:45 gives 08:45.
        /// </summary>
        [Ignore]
        public DateTime? EffectiveVisitStart => ModifiedStartTime ?? VisitStart;

        public DateTime? VisitEnd { get; set; }
        [Ignore]
        public DateTime? EffectiveVisitEnd => ModifiedEndTime ?? VisitEnd;

        /// <summary>
        /// UTC tick counts for clock-in and clock-out, where 0 means not recorded;
        /// StartTimeUTCValue and EndTimeUTCValue wrap them as DateTime values.
        /// </summary>
        public long StartTimeUTC { get; set; }
        public long EndTimeUTC { get; set; }
        public bool StartEVV { get; set; }
        public bool EndEVV { get; set; }
        public int ServiceUID { get; set; }
        /// <summary>
        /// Indexed so visits can be looked up by worker.
        /// </summary>
        [Indexed]
        public int WorkerUID { get; set; }
        public int ClientUID { get; set; }
        public int AdmissionUID { get; set; }
        /// <summary>
        /// A coordinate of exactly 0 on either axis is treated as "no location" by
        /// StartGPSDescription and EndGPSDescription.
        /// </summary>
        public double GPSStartLat { get; set; }
        public double GPSStartLng { get; set; }
        public double GPSEndLat { get; set; }
        public double GPSEndLng { get; set; }
        public double GPSStartPrecision { get; set; }
        public double GPSEndPrecision { get; set; }
        public long GPSStartTime { get; set; }
        public long GPSEndTime { get; set; }

        /// <summary>
        /// Shown side by side in VersionDescription and StatusDescriptionAndVersion.
        /// </summary>
        public int SyncVersion { get; set; }
        public int CurrentVersion { get; set; }

        /// <summary>
        /// Whole-hour offsets of local time from UTC, set by SetStartTime and SetEndTime.
        /// </summary>
        public int TimezoneOffset { get; set; }
        public int TimezoneOffsetEnd { get; set; }
        public long ScheduleItemUID { get; set; }
        public int VisitStatus { get; set; }
        /// <summary>
        /// Defaults to true for a newly constructed visit.
        /// </summary>
        public bool IsPayable { get; set; } = true;
        public long ServiceTransactionUID { get; set; }

        public int ModificationStartReason { get; set; }
        public int ModificationEndReason { get; set; }
        public string ModificationExplanation { get; set; }
        public bool IsCDS { get; set; }
        public bool IsGroup { get; set; }
        public CarePlanTypes CarePlanType { get; set; }

        /// <summary>
        /// Keys used by the lazy StartAddress and EndAddress getters to fetch the matching address.
        /// </summary>
        public Guid? StartAddressID { get; set; }
        public Guid? EndAddressID { get; set; }
        /// <summary>
        /// Raw signature bytes; HasClientSignature is false both for null and for an empty array,
        /// since a null length compares as false.
        /// </summary>
        public byte[] ClientSignature { get; set; }
        [JsonIgnore][Ignore]
        public bool HasClientSignature => ClientSignature?.Length > 0;

        public byte[] WorkerSignature { get; set; }
        [JsonIgnore][Ignore]
        public bool HasWorkerSignature => WorkerSignature?.Length > 0;

        /// <summary>
        /// Sort key in ticks: the modified start if present, else VisitStart, else 0, which sorts
        /// visits with no start before all others.
        /// </summary>
        [JsonIgnore][Ignore]
        public long SortDate
        {
            get
            {
                if (ModifiedStartTime.HasValue)
                {
                    return ModifiedStartTime.Value.Ticks;
                }
                else if (VisitStart.HasValue)
                {
                    return VisitStart.Value.Ticks;
                }
                else
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// Cache for StartAddress; also filled directly through the setter.
        /// </summary>
        [JsonIgnore]
        private ClientAddress _StartAddress;
        /// <summary>
        /// Loads the address on first read when StartAddressID is set; a null lookup result is not
        /// cached, so later reads query again.
        /// </summary>
        [JsonIgnore][Ignore]
        public ClientAddress StartAddress
        {
            get
            {
                if (_StartAddress == null)
                {
                    if (StartAddressID.HasValue)
                    {
                        var database = Locator.Current.GetService<IDatabaseConnection>();
                        _StartAddress = ClientAddressFactory.GetClientAddress(database, StartAddressID.Value);
                    }
                }
                return _StartAddress;
            }
            set
            {
                _StartAddress = value;
            }
        }

        /// <summary>
        /// Cache for EndAddress, same rules as the start address cache.
        /// </summary>
        [JsonIgnore]
        private ClientAddress _EndAddress;
        /// <summary>
        /// Same lazy pattern as StartAddress, keyed by EndAddressID.
        /// </summary>
        [JsonIgnore][Ignore]
        public ClientAddress EndAddress
        {
            get
            {
                if (_EndAddress == null)
                {
                    if (EndAddressID.HasValue)
                    {
                        var database = Locator.Current.GetService<IDatabaseConnection>();
                        _EndAddress = ClientAddressFactory.GetClientAddress(database, EndAddressID.Value);
                    }
                }
                return _EndAddress;
            }
            set
            {
                _EndAddress = value;
            }
        }

        /// <summary>
        /// Bit set of EVVExceptionTypes; None (0) means no exception, and the IsExceptionType
        /// properties below set or clear single bits.
        /// </summary>
        public EVVExceptionTypes ExceptionType { get; set; } = EVVExceptionTypes.None;

        /// <summary>
        /// Decides whether the visit's task answers are complete enough to finish. For a group
        /// visit, at least one client must be selected and every client must be valid. Any task
        /// left incomplete then forces false. Otherwise, the result is true if some task's status
        /// is not No, or, as a fallback, if no real task is selected but some narrative has text.
        /// </summary>
        public bool IsValid()
        {
            var isValid = false;

            // Group visits fail fast here before any task is inspected.
            if (IsGroup)
            {
                if (!GroupClients.AnySelected() || !GroupClients.AllValid())
                {
                    return false;
                }
            }

            // Resets the flags before scanning TaskCodes; reading TaskCodes may load them from the
            // database.
            isValid = false;
            var hasTaskSelected = false;
            var taskHasAnswers = false;
            var hasIncompleteTask = false;

            // A single pass gathers four facts: whether any IsTask entry exists, whether any
            // status is other than No, whether any narrative has text, and whether any task is
            // incomplete.
            foreach (var taskCode in TaskCodes)
            {
                if (taskCode.IsTask)
                {
                    hasTaskSelected = true;
                }
                // One task with any status other than No is enough to make the visit provisionally
                // valid.
                if (taskCode.Status != VisitTask.Statuses.No)
                {
                    isValid = true;
                }
                // A required narrative counts as incomplete when blank and as answered when not;
                // an optional narrative only counts as answered when it has text.
                if (taskCode.IsNarrative)
                {
                    if (taskCode.IsValueRequired)
                    {
                        if (string.IsNullOrWhiteSpace(taskCode.StringValue))
                        {
                            hasIncompleteTask = true;
                        }
                        else
                        {
                            taskHasAnswers = true;
                        }
                    }
                    else
                    {
                        if (!string.IsNullOrWhiteSpace(taskCode.StringValue))
                        {
                            taskHasAnswers = true;
                        }
                    }

                    // A narrative can also be marked incomplete by its own rule, independent of
                    // whether it has text.
                    if (taskCode.IsNarativeIncomplete)
                    {
                        hasIncompleteTask = true;
                    }
                }
                else if (taskCode.IsScore)
                {
                    // A score task is incomplete only when a value is required and no scores were
                    // entered.
                    if (taskCode.IsValueRequired && (!taskCode.Scores.Any()))
                    {

                        hasIncompleteTask = true;
                    }
                }
                else
                { 
                    // Any other kind of task is incomplete when it needs a note that is missing.
                    if (taskCode.IsRequiredNoteMissing)
                    {
                        hasIncompleteTask = true;
                    }
                }

            }

            // Incompleteness overrides everything, including tasks with a status set.
            if (hasIncompleteTask)
            {
                isValid = false;
            }
            else
            {
                // Example: the only entry is an optional narrative with text and Status No, and it
                // is not an IsTask entry; isValid stays false in the loop, but this branch makes
                // the result true.
                if ((!isValid) && (!hasTaskSelected) && taskHasAnswers)
                {
                    isValid = true;
                }
            }
            return isValid;
        }

        /// <summary>
        /// True when any exception bit is set.
        /// </summary>
        [JsonIgnore][Ignore]
        public bool IsException => ExceptionType != EVVExceptionTypes.None;

        /// <summary>
        /// Reads and writes bit StartTime (1) of ExceptionType. For example, with ExceptionType =
        /// EndLocation (8), setting this true gives 9 and setting it false gives back 8.
        /// </summary>
        [JsonIgnore][Ignore]
        public bool IsExceptionTypeStartTime
        {
            get
            {
                return (ExceptionType & EVVExceptionTypes.StartTime) == EVVExceptionTypes.StartTime;
            }
            set
            {
                var oldValue = ExceptionType;

                if (value)
                {
                    ExceptionType |= EVVExceptionTypes.StartTime;
                }
                else
                {
                    ExceptionType &= ~EVVExceptionTypes.StartTime;
                }

                // Raises IsException only when the bit actually flips, so setting the same value
                // twice raises no notification.
                if (oldValue != ExceptionType)
                {
                    OnPropertyChanged("IsException");
                }
            }
        }

        /// <summary>
        /// Same pattern for bit EndTime (2).
        /// </summary>
        [JsonIgnore][Ignore]
        public bool IsExceptionTypeEndTime
        {
            get
            {
                return (ExceptionType & EVVExceptionTypes.EndTime) == EVVExceptionTypes.EndTime;
            }
            set
            {
                var oldValue = ExceptionType;

                if (value)
                {
                    ExceptionType |= EVVExceptionTypes.EndTime;
                }
                else
                {
                    ExceptionType &= ~EVVExceptionTypes.EndTime;
                }

                if (oldValue != ExceptionType)
                {
                    OnPropertyChanged("IsException");
                }
            }
        }

        /// <summary>
        /// Same pattern for bit StartLocation (4).
        /// </summary>
        [JsonIgnore][Ignore]
        public bool IsExceptionTypeStartLocation
        {
            get
            {
                return (ExceptionType & EVVExceptionTypes.StartLocation) == EVVExceptionTypes.StartLocation;
            }
            set
            {
                var oldValue = ExceptionType;

                if (value)
                {
                    ExceptionType |= EVVExceptionTypes.StartLocation;
                }
                else
                {
                    ExceptionType &= ~EVVExceptionTypes.StartLocation;
                }

                if (oldValue != ExceptionType)
                {
                    OnPropertyChanged("IsException");
                }
            }
        }

        /// <summary>
        /// Same pattern for bit EndLocation (8).
        /// </summary>
        [JsonIgnore][Ignore]
        public bool IsExceptionTypeEndLocation
        {
            get
            {
                return (ExceptionType & EVVExceptionTypes.EndLocation) == EVVExceptionTypes.EndLocation;
            }
            set
            {
                var oldValue = ExceptionType;

                if (value)
                {
                    ExceptionType |= EVVExceptionTypes.EndLocation;
                }
                else
                {
                    ExceptionType &= ~EVVExceptionTypes.EndLocation;
                }

                if (oldValue != ExceptionType)
                {
                    OnPropertyChanged("IsException");
                }
            }
        }

        /// <summary>
        /// Same pattern for bit TaskCodes (16).
        /// </summary>
        [JsonIgnore][Ignore]
        public bool IsExceptionTypeTaskCodes
        {
            get
            {
                return (ExceptionType & EVVExceptionTypes.TaskCodes) == EVVExceptionTypes.TaskCodes;
            }
            set
            {
                var oldValue = ExceptionType;

                if (value)
                {
                    ExceptionType |= EVVExceptionTypes.TaskCodes;
                }
                else
                {
                    ExceptionType &= ~EVVExceptionTypes.TaskCodes;
                }

                if (oldValue != ExceptionType)
                {
                    OnPropertyChanged("IsException");
                }
            }
        }

        /// <summary>
        /// MaxLength declares the SQLite column length for these free-text notes.
        /// </summary>
        [MaxLength(10000)]
        public string ExceptionNote { get; set; }

        [MaxLength(10000)]
        public string AdditionalNote { get; set; }

        /// <summary>
        /// Backing store for the hand-entered start time.
        /// </summary>
        private DateTime? _ModifiedStartTime;
        public DateTime? ModifiedStartTime
        {
            // Both getter and setter rebuild the value from its ticks with
            // DateTimeKind.Unspecified. A UTC or local value therefore keeps its clock reading but
            // loses its kind, and no time-zone conversion happens.
            get { return _ModifiedStartTime.HasValue ? new DateTime(_ModifiedStartTime.Value.Ticks, DateTimeKind.Unspecified) : default(DateTime?); }
            set {
                if (value.HasValue)
                {
                    _ModifiedStartTime = new DateTime(value.Value.Ticks, DateTimeKind.Unspecified);
                }
                else
                {
                    _ModifiedStartTime = default(DateTime?);
                }
            }
        }

        /// <summary>
        /// Empty string when no modified start is set; otherwise a three-letter day, three-letter
        /// month, two-digit day and 12-hour time with AM/PM.
        /// </summary>
        [JsonIgnore][Ignore]
        public string FormattedModifiedStartTime
        {
            get
            {
                return _ModifiedStartTime.HasValue ? ModifiedStartTime.Value.ToString("ddd MMM dd hh:mm tt") : "";
            }
        }

        /// <summary>
        /// Backing store for the hand-entered end time, handled like the start time.
        /// </summary>
        private DateTime? _ModifiedEndTime;
        public DateTime? ModifiedEndTime
        {
            get { return _ModifiedEndTime.HasValue ? new DateTime(_ModifiedEndTime.Value.Ticks, DateTimeKind.Unspecified) : default(DateTime?); }
            set {
                if (value.HasValue)
                {
                    _ModifiedEndTime = new DateTime(value.Value.Ticks, DateTimeKind.Unspecified);
                }
                else
                {
                    _ModifiedEndTime = default(DateTime?);
                }
            }
        }

        /// <summary>
        /// Empty when no modified end is set, otherwise the same format as
        /// FormattedModifiedStartTime.
        /// </summary>
        [JsonIgnore][Ignore]
        public string FormattedModifiedEndTime
        {
            get
            {
                return _ModifiedEndTime.HasValue ? ModifiedEndTime.Value.ToString("ddd MMM dd hh:mm tt") : "";
            }
        }

        /// <summary>
        /// True only while the end time is marked modified and that time is more than 5 minutes
        /// past local now; e.g. at 14:00 an end of 14:04 gives false and 14:06 gives true.
        /// </summary>
        [JsonIgnore][Ignore]
        public bool HasFutureEndTime
        {
            get
            {
                if (IsEndTimeModified)
                {
                    if (ModifiedEndTime.HasValue)
                    {
                        if (ModifiedEndTime.Value > DateTime.Now.AddMinutes(5))
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
        }
        /// <summary>
        /// Backing field; IsClientSignatureRequired reads it directly.
        /// </summary>
        private bool _IsStartTimeModified;
        /// <summary>
        /// Turning this on when no modified start exists seeds ModifiedStartTime from VisitStart,
        /// or from the current local time if VisitStart is unset. Turning it off keeps any existing
        /// ModifiedStartTime. Because of that, Duration can still use the modified value after the
        /// toggle is off.
        /// </summary>
        public bool IsStartTimeModified
        {
            get { return _IsStartTimeModified; }
            set
            {
                if (_IsStartTimeModified != value)
                {
                    // Within the outer change check, value differs from the field, so this branch
                    // runs exactly when switching from off to on.
                    if (value && (value != _IsStartTimeModified))
                    {
                        if (!ModifiedStartTime.HasValue)
                        {
                            if (VisitStart.HasValue)
                            {
                                ModifiedStartTime = VisitStart.Value;
                            }
                            else
                            {
                                ModifiedStartTime = DateTime.Now;
                            }
                            OnPropertyChanged("ModifiedStartTime");
                        }
                    }

                    // The field is updated before notifying so that dependent properties, such as
                    // the clock-in icon and AllowChangeStartTime, read the new state.
                    _IsStartTimeModified = value;
                    OnPropertyChanged("IsStartTimeModified");
                    OnPropertyChanged("ModifyClockInIcon");
                    OnPropertyChanged("ModifiedStartTime");
                    OnPropertyChanged("ModifiedStartDateOnly");
                    OnPropertyChanged("ModifiedStartTimeOnly");
                    OnPropertyChanged("AllowChangeStartTime");
                }
            }
        }

        /// <summary>
        /// Inverse of IsStartTimeModified, for binding.
        /// </summary>
        public bool IsNotStartTimeModified
        { get { return !IsStartTimeModified; } }

        /// <summary>
        /// Backing field; IsClientSignatureRequired reads it directly.
        /// </summary>
        private bool _IsEndTimeModified;
        /// <summary>
        /// Mirror of IsStartTimeModified for the end: switching on seeds ModifiedEndTime from
        /// VisitEnd, or from now, when no modified end exists yet.
        /// </summary>
        public bool IsEndTimeModified
        {
            get { return _IsEndTimeModified; }
            set
            {
                if (_IsEndTimeModified != value)
                {
                    if (value && (value != _IsEndTimeModified))
                    {
                        if (!ModifiedEndTime.HasValue)
                        {
                            if (VisitEnd.HasValue)
                            {
                                ModifiedEndTime = VisitEnd.Value;
                            }
                            else
                            {
                                ModifiedEndTime = DateTime.Now;
                            }
                            OnPropertyChanged("ModifiedEndTime");
                        }


                    }

                    _IsEndTimeModified = value;
                    OnPropertyChanged("IsEndTimeModified");
                    OnPropertyChanged("ModifyClockOutIcon");
                    OnPropertyChanged("ModifiedEndTime");
                    OnPropertyChanged("ModifiedEndDateOnly");
                    OnPropertyChanged("ModifiedEndTimeOnly");
                    OnPropertyChanged("AllowChangeEndTime");
                }
            }
        }

        /// <summary>
        /// Inverse of IsEndTimeModified, for binding.
        /// </summary>
        public bool IsNotEndTimeModified
        { get { return !IsEndTimeModified; } }

        /// <summary>
        /// Backing store for EVVState; it defaults to Loading (0).
        /// </summary>
        private EVVStates _EVVState { get; set; }
        /// <summary>
        /// Passes a null property name, the INotifyPropertyChanged form meaning all properties may
        /// have changed, since status text, icons and GPS text all depend on the state.
        /// </summary>
        public EVVStates EVVState
        {
            get { return _EVVState; }
            set
            {
                if (value != _EVVState)
                {
                    _EVVState = value;
                    OnPropertyChanged(null);
                }
            }
        }

        /// <summary>
        /// Flags enum: each value is its own bit, so several exceptions can be combined, e.g.
        /// StartTime | EndLocation = 9.
        /// </summary>
        [Flags]
        public enum EVVExceptionTypes
        {
            None = 0,
            StartTime = 1,
            EndTime = 2,
            StartLocation = 4,
            EndLocation = 8,
            TaskCodes = 16
        }

        /// <summary>
        /// Non-negative values cover the steps from Loading to Completed; negative values mark
        /// Exception, Cancelled and NoEVV.
        /// </summary>
        public enum EVVStates
        {
            Loading = 0,
            SelectClient = 1,
            SelectCarePlan = 2,
            Started = 3,
            Ending = 4,
            SelectTasks = 5,
            PendingClientSignature = 6,
            PendingWorkerSignature = 7,
            Completed = 8,
            Exception = -1,
            Cancelled = -2,
            NoEVV = -3
        }

        public int AdmissionType { get; set; }
        /// <summary>
        /// Defaults to empty so CarePlanOrService falls back to ServiceDescription until a care
        /// plan name is set.
        /// </summary>
        public string CarePlan { get; set; } = "";
        public int AdmissionCarePlanUID { get; set; }
        public int CarePlanUID { get; set; }
        public string ServiceDescription { get; set; }

        /// <summary>
        /// Returns the street of the start address when both coordinates are non-zero and an
        /// address with a non-blank Street1 is found. Returns "Captured" when there are coordinates
        /// but no usable address, and "No Location" otherwise.
        /// </summary>
        [Ignore][JsonIgnore]
        public string StartGPSDescription
        {
            get
            {
                //Possible Start GPS Start States
                //1. Address Captured    (GPSStartLat and GPSStartLng, Address Filled In)
                //2. Location Captured  (GPSStartLat and GPSStartLng, No Address Matched)

                if ((GPSStartLat != 0) && (GPSStartLng != 0))
                {
                    if (StartAddressID.HasValue)
                    {
                        // A missing address or a blank Street1 falls through to "Captured".
                        var addrDescription = StartAddress?.Street1;

                        return !string.IsNullOrWhiteSpace(addrDescription) ? addrDescription : "Captured";
                    }
                    else
                    {
                        return "Captured";
                    }
                }
                else
                {
                    return "No Location";
                }
            }
        }

        /// <summary>
        /// Works like StartGPSDescription for the end coordinates. The difference is that an
        /// unfinished visit with no end fix shows the live CurrentGPSDescription instead of "No
        /// Location".
        /// </summary>
        [Ignore]
        [JsonIgnore]
        public string EndGPSDescription
        {
            get
            {
                if ((GPSEndLat != 0) && (GPSEndLng != 0))
                {
                    if (EndAddressID.HasValue)
                    {
                        var addrDescription = EndAddress?.Street1;

                        return !string.IsNullOrWhiteSpace(addrDescription) ? addrDescription : "Captured";
                    }
                    else
                    {
                        return "Captured";
                    }
                }
                else
                {
                    // Only a Completed visit reports a missing end location as final; other states
                    // still show the live reading or "Checking...".
                    if (EVVState == EVVStates.Completed)
                    {
                        return "No Location";
                    }
                    else
                    {
                        return !string.IsNullOrWhiteSpace(CurrentGPSDescription) ? CurrentGPSDescription : "Checking...";
                    }
                }
            }
        }


        /// <summary>
        /// Prefers the care plan name and uses the service description when the name is blank or
        /// whitespace.
        /// </summary>
        [Ignore]
        [JsonIgnore]
        public string CarePlanOrService
        {
            get
            {
                return string.IsNullOrWhiteSpace(CarePlan) ? ServiceDescription : CarePlan;
            }
        }

        /// <summary>
        /// Live location text set by callers while a visit is in progress; it starts as
        /// "Checking...".
        /// </summary>
        [Ignore]
        [JsonIgnore]
        public string CurrentGPSDescription { get; set; } = "Checking...";

        /// <summary>
        /// Cache for the admission care plan.
        /// </summary>
        private AdmissionCarePlan _AdmissionCarePlan;
        [Ignore]
        [JsonIgnore]
        public AdmissionCarePlan AdmissionCarePlan
        {
            get
            {
                if (_AdmissionCarePlan == null)
                {
                    // No lookup is made when AdmissionCarePlanUID is 0 or negative; a null result
                    // is not cached, so later reads look again.
                    _AdmissionCarePlan = AdmissionCarePlanUID > 0 ? AdmissionCarePlanFactory.GetForAdmissionCarePlanUID(AdmissionCarePlanUID, EnterpriseUID) : null;
                }
                return _AdmissionCarePlan;
            }
        }

        /// <summary>
        /// Cache for the care plan goals; it stays null, and is retried on each read, while there
        /// is no admission care plan.
        /// </summary>
        List<AdmissionCarePlanGoal> _Goals = null;
        [Ignore]
        [JsonIgnore]
        public List<AdmissionCarePlanGoal> Goals
        {
            get
            {
                if (_Goals == null)
                {
                    _Goals = AdmissionCarePlan != null ? AdmissionCarePlanGoalFactory.GetForAdmissionCarePlanID(AdmissionCarePlan.Id) : null;
                }

                return _Goals;
            }
        }


        /// <summary>
        /// Travel time as decimal hours; TravelTimeHours and TravelTimeMinutes split it for
        /// editing.
        /// </summary>
        public decimal TravelTime { get; set; }
        /// <summary>
        /// Whole-hour part; setting it keeps the fractional part, e.g. TravelTime 1.75 with hours
        /// set to 3 gives 3.75.
        /// </summary>
        [Ignore]
        [JsonIgnore]
        public int TravelTimeHours
        {
            get
            {
                return Convert.ToInt32(Math.Floor(TravelTime));
            }
            set
            {
                var originalMinutes = TravelTime - Math.Floor(TravelTime);
                TravelTime = Convert.ToDecimal(value) + originalMinutes;
            }
        }

        /// <summary>
        /// Minutes part as a whole number: TravelTime 1.5 reads as 30, and setting 45 gives 1 +
        /// 45/60 = 1.75.
        /// </summary>
        [Ignore]
        [JsonIgnore]
        public decimal TravelTimeMinutes
        {
            get
            {
                var minutes = (TravelTime - Math.Floor(TravelTime)) * 60;
                // Convert.ToInt32 rounds to the nearest integer, with ties going to the even
                // number, rather than truncating.
                return Convert.ToInt32(minutes);
            }
            set
            {
                var hours = Math.Floor(TravelTime);
                TravelTime = hours + (Convert.ToDecimal(value) / 60);
            }
        }

        public decimal Mileage { get; set; }

        /// <summary>
        /// Any hand-modified start or end time requires a client signature whatever the care plan
        /// says. Otherwise the care plan's flag decides, with false when there is no care plan.
        /// </summary>
        [Ignore]
        [JsonIgnore]
        public bool IsClientSignatureRequired
        {
            get
            {
                if (_IsEndTimeModified || _IsStartTimeModified)
                {
                    return true;
                }

                return AdmissionCarePlan?.ClientSignatureRequired ?? false;
            }
        }

        [Ignore]
        [JsonIgnore]
        public string ClientSignatureStatus
        {
            get
            {
                return MakeSignatureStatus(IsClientSignatureRequired, HasClientSignature);
            }
        }

        /// <summary>
        /// Only the care plan's flag decides; false when there is no care plan.
        /// </summary>
        [Ignore]
        [JsonIgnore]
        public bool IsWorkerSignatureRequired
        {
            get
            {
                return AdmissionCarePlan?.WorkerSignatureRequired ?? false;
            }
        }

        [Ignore]
        [JsonIgnore]
        public string WorkerSignatureStatus
        {
            get
            {
                return MakeSignatureStatus(IsWorkerSignatureRequired, HasWorkerSignature);
            }
        }

        /// <summary>
        /// A present signature reports "Completed" even when none was required; otherwise the text
        /// reflects whether one is required.
        /// </summary>
        public string MakeSignatureStatus(bool signatureRequired, bool hasSignature)
        {
            if (hasSignature)
            {
                return "Completed";
            }
            else if (signatureRequired)
            {
                return "Signature Required";
            }
            else
            {
                return "Not Required";
            }
        }

        /// <summary>
        /// True when a signature is required but none has been captured; the worker version below
        /// follows the same rule.
        /// </summary>
        [Ignore]
        [JsonIgnore]
        public bool IsWaitingOnClientSignature
        {
            get
            {
                return IsClientSignatureRequired && (HasClientSignature == false);
            }
        }

        [Ignore]
        [JsonIgnore]
        public bool IsWaitingOnWorkerSignature
        {
            get
            {
                return IsWorkerSignatureRequired && (HasWorkerSignature == false);
            }
        }

        /// <summary>
        /// Duration of the visit, using newEndTimeUTC as the end when given. Otherwise it uses the
        /// stored end, and failing that the current time. When either time-modification flag is on,
        /// it works from the modified times or the recorded local times instead. When neither is
        /// on, it prefers the UTC tick values so a daylight-saving change during the visit does not
        /// shift the result.
        /// </summary>
        public TimeSpan CalculateDuration(DateTime? newEndTimeUTC)
        {
            DateTime? gpsEndTimeUTC = newEndTimeUTC;
            DateTime? effectiveEndTime = null;

            // A supplied end is treated as UTC and converted to local time for the local-time
            // comparisons.
            if (gpsEndTimeUTC.HasValue)
            {
                effectiveEndTime = newEndTimeUTC.Value.ToLocalTime();
            }
            else if (EndTimeUTC > 0)
            {
                gpsEndTimeUTC = EndTimeUTCValue;
                effectiveEndTime = VisitEnd;
            }

            // With no supplied end and no stored VisitEnd, the visit is treated as still running
            // up to now.
            if (!effectiveEndTime.HasValue)
            {
                gpsEndTimeUTC = DateTime.UtcNow;
                effectiveEndTime = gpsEndTimeUTC.Value.ToLocalTime();
            }

            // Keyed on the modification flags; each side uses its modified time when set and the
            // recorded local time otherwise, and an open end runs to local now.
            if (IsStartTimeModified || IsEndTimeModified)
            {
                DateTime? localStart;
                DateTime? localEnd;

                if (ModifiedStartTime.HasValue)
                {
                    localStart = ModifiedStartTime;
                }
                else
                {
                    localStart = VisitStart;
                }

                if (ModifiedEndTime.HasValue)
                {
                    localEnd = ModifiedEndTime;
                }
                else
                {
                    localEnd = VisitEnd;
                }

                if (localStart.HasValue)
                {
                    if (localEnd.HasValue)
                    {
                        return localEnd.Value - localStart.Value;
                    }
                    else
                    {
                        return DateTime.Now - localStart.Value;
                    }
                }
                else
                {
                    return TimeSpan.Zero;
                }
            }
            else
            {
                // UTC ticks win when a start tick exists. E.g. a start at 08:00 UTC and a supplied
                // end of 10:30 UTC give 2h30m whatever the local offsets were.
                if (VisitStart.HasValue)
                {
                    if (effectiveEndTime.HasValue)
                    {
                        if (StartTimeUTC > 0)
                        {
                            return gpsEndTimeUTC.Value - StartTimeUTCValue.Value;
                        }
                        else
                        {
                            return effectiveEndTime.Value - VisitStart.Value;
                        }
                    }
                    else
                    {
                        if (StartTimeUTC > 0)
                        {
                            return DateTime.UtcNow - StartTimeUTCValue.Value;
                        }
                        else
                        {
                            return DateTime.Now - VisitStart.Value;
                        }
                    }
                }
                else
                {
                    return TimeSpan.Zero;
                }
            }
        }

        /// <summary>
        /// Like CalculateDuration without a supplied end, except that the choice between modified
        /// and recorded times depends on whether ModifiedStartTime or ModifiedEndTime has a value,
        /// not on the modification flags.
        /// </summary>
        [Ignore]
        [JsonIgnore]
        public TimeSpan Duration
        {
            get
            {
                DateTime? localStart;
                DateTime? localEnd;

                if (ModifiedStartTime.HasValue || ModifiedEndTime.HasValue)
                {
                    if (ModifiedStartTime.HasValue)
                    {
                        localStart = ModifiedStartTime;
                    }
                    else
                    {
                        localStart = VisitStart;
                    }

                    if (ModifiedEndTime.HasValue)
                    {
                        localEnd = ModifiedEndTime;
                    }
                    else
                    {
                        localEnd = VisitEnd;
                    }

                    if (localStart.HasValue)
                    {
                        if (localEnd.HasValue)
                        {
                            return localEnd.Value - localStart.Value;
                        }
                        else
                        {
                            return DateTime.Now - localStart.Value;
                        }
                    }
                    else
                    {
                        return TimeSpan.Zero;
                    }
                }
                else
                {
                    if (VisitStart.HasValue)
                    {
                        if (VisitEnd.HasValue)
                        {
                            // With both local times recorded and a start tick present, the UTC
                            // difference is used instead of the local one.
                            if (StartTimeUTC > 0)
                            {
                                return EndTimeUTCValue.Value - StartTimeUTCValue.Value;
                            }
                            else
                            {
                                return VisitEnd.Value - VisitStart.Value;
                            }
                        }
                        else
                        {
                            if (StartTimeUTC > 0)
                            {
                                return DateTime.UtcNow - StartTimeUTCValue.Value;
                            }
                            else
                            {
                                return DateTime.Now - VisitStart.Value;
                            }
                        }
                    }
                    else
                    {
                        return TimeSpan.Zero;
                    }
                }
            }
        }

        /// <summary>
        /// Wraps StartTimeUTC as a UTC DateTime, or null when the tick count is 0 or less.
        /// </summary>
        [Ignore]
        [JsonIgnore]
        public DateTime? StartTimeUTCValue
        {
            get
            {
                if (StartTimeUTC > 0)
                {
                    return new DateTime(StartTimeUTC, DateTimeKind.Utc);
                }
                else
                {
                    return default(DateTime?);
                }
            }
            // Stores the ticks as given with no conversion, so the value passed should already be
            // UTC; null stores 0.
            set
            {
                if (value.HasValue)
                {
                    StartTimeUTC = value.Value.Ticks;
                }
                else
                {
                    StartTimeUTC = 0;
                }
            }
        }

        /// <summary>
        /// Same wrapping for EndTimeUTC, with the same UTC precondition on the setter.
        /// </summary>
        [Ignore]
        [JsonIgnore]
        public DateTime? EndTimeUTCValue
        {
            get
            {
                if (EndTimeUTC > 0)
                {
                    return new DateTime(EndTimeUTC, DateTimeKind.Utc);
                }
                else
                {
                    return default(DateTime?);
                }
            }
            set
            {
                if (value.HasValue)
                {
                    EndTimeUTC = value.Value.Ticks;
                }
                else
                {
                    EndTimeUTC = 0;
                }
            }
        }

        /// <summary>
        /// Each side prefers the modified time over the recorded one.
        /// </summary>
        [Ignore]
        [JsonIgnore]
        public string FormattedStartAndEndTime
        {
            get { return FormattedStartTime + " - " + FormattedEndTime; }
        }

        /// <summary>
        /// Formats Duration as hours and minutes: 2h30m gives "02:30", and 27h05m gives "27:05",
        /// because TimeSpan's hh stops at 23.
        /// </summary>
        [Ignore]
        [JsonIgnore]
        public string FormattedDuration
        {
            get
            {
                // Any exception raised while evaluating Duration yields an empty string instead of
                // reaching the view.
                try
                {
                    string strDuration = null;
                    if (Duration.TotalHours < 24)
                    {
                        strDuration = Duration.ToString(@"hh\:mm");
                    }
                    else
                    {
                        strDuration = Convert.ToInt32(Math.Floor(Duration.TotalHours)).ToString() + ":" + Duration.Minutes.ToString("00");
                    }
                    return strDuration;
                }
                catch
                {
                    return "";
                }
            }
        }


        /// <summary>
        /// Shows the local and synced version counters together.
        /// </summary>
        [Ignore]
        [JsonIgnore]
        public string VersionDescription
        {
            get
            {
                return $"Current: {CurrentVersion} Synced: {SyncVersion}";
            }
        }

        public string ClientName { get; set; } = "";


        /// <summary>
        /// Total hours with two decimals and group separators, e.g. 2.5 gives "2.50" in a culture
        /// that uses a point as decimal separator.
        /// </summary>
        [Ignore]
        [JsonIgnore]
        public string FormattedHours
        {
            get
            {
                try
                {
                    var hours = Duration.TotalHours;
                    return hours.ToString("###,##0.00");
                }
                catch
                {
                    return "";
                }
            }
        }

        /// <summary>
        /// Combines both forms, e.g. 2h30m gives "02:30 (2.50 hours)"; like the others, any
        /// exception yields an empty string.
        /// </summary>
        [Ignore]
        [JsonIgnore]
        public string FormattedDurationAndHours
        {
            get
            {
                try
                {
                    string strDuration = null;
                    if (Duration.TotalHours < 24)
                    {
                        strDuration = Duration.ToString(@"hh\:mm");
                    }
                    else
                    {
                        strDuration = Convert.ToInt32(Math.Floor(Duration.TotalHours)).ToString() + ":" + Duration.Minutes.ToString("00");
                    }

                    strDuration += " (" + Duration.TotalHours.ToString("###,##0.00") + " hours)";

                    return strDuration;
                }
                catch
                {
                    return "";
                }
            }
        }


        private ObservableCollection<VisitTask> _ObservableTasks = new ObservableCollection<VisitTask>();

        /// <summary>
        /// Cache for TaskCodes; it stays null until first read or an explicit set.
        /// </summary>
        [JsonIgnore]
        List<VisitTask> _TaskCodes = null;
        /// <summary>
        /// Ignored as a SQLite column but still serialized to JSON. On first read it loads the
        /// visit's tasks by Id, and if the visit has started it copies each positive
        /// ActualFrequency from the care plan's utilization onto tasks with the same TaskCodeUID.
        /// </summary>
        [Ignore]
        public List<VisitTask> TaskCodes
        {
            get
            {
                if (_TaskCodes == null)
                {
                    var database = Locator.Current.GetService<IDatabaseConnection>();
                    _TaskCodes = VisitTaskFactory.GetForVisitID(Id);

                    if (VisitStart.HasValue)
                    {
                        // Utilization is taken as of VisitStart, and only entries with a positive
                        // ActualFrequency are applied.
                        var utilized = CarePlanTaskUtilizationFactory.GetForAdmissionCarePlanUID(database, AdmissionCarePlanUID, EnterpriseUID, VisitStart.Value).Where(y => y.ActualFrequency > 0);

                        foreach (var u in utilized)
                        {
                            foreach (var codes in _TaskCodes.Where(x => x.TaskCodeUID == u.TaskCodeUID))
                            {
                                codes.ActualFrequency = u.ActualFrequency;
                            }
                        }
                    }
                    // Notifies only on the loading read, so views bound to the count refresh once
                    // the list exists.
                    OnPropertyChanged("TaskCodeCount");
                    OnPropertyChanged("TaskCodes");
                }
                return _TaskCodes;
            }
            // Assigning the list raises no notification.
            set
            {
                _TaskCodes = value;
            }
        }

        /// <summary>
        /// Reads the cache only, so it is 0 until TaskCodes has been read or set; it never triggers
        /// a load.
        /// </summary>
        [Ignore]
        [JsonIgnore]
        public int TaskCodeCount => _TaskCodes?.Count ?? 0;

        /// <summary>
        /// Like TaskCodeCount, it never triggers a database load.
        /// </summary>
        [Ignore]
        [JsonIgnore]
        public int GroupClientCount => _GroupClients?.Count ?? 0;

        /// <summary>
        /// Builds the group client list when none exists yet. Clients come from the schedule item's
        /// group admissions when the visit has a schedule item that provides them, and otherwise
        /// from all of the parent client's group admissions. Each client's tasks are initialized
        /// before the list is published.
        /// </summary>
        internal void InitializeGroupClients(int parentClientUID, int enterpriseUID, ICarePlan carePlan)
        {
            // Reading GroupClients here can itself load saved clients for a group visit, and in
            // that case nothing is rebuilt.
            if ((GroupClients == null) || (GroupClients.Count == 0))
            {
                var database = Locator.Current.GetService<IDatabaseConnection>();

                // GetScheduleItem returns null without a positive ScheduleItemUID, which selects
                // the admissions-only path.
                var scheduleGroupAdmissions = GetScheduleItem()?.ScheduleGroupAdmissions?.ToList();

                var admissions = ClientFactory.GetGroupClients(database, parentClientUID, enterpriseUID);

                var groupClients = scheduleGroupAdmissions != null ? getGroupClientsFromScheduleGroupAdmissions(scheduleGroupAdmissions, admissions) : getGroupClientsFromAdmissions(admissions);

                // Tasks are initialized before the list is stored, so observers never see clients
                // without tasks.
                groupClients.ForEach(gc => gc.InitializeTasks());

                _GroupClients = groupClients;

                OnPropertyChanged("GroupClients");
                OnPropertyChanged("GroupClientCount");
            }

            // Every admission becomes a client, preselected when the care plan selects all clients
            // on start.
            List<VisitGroupClient> getGroupClientsFromAdmissions(List<AdmissionInfo> admissions)
            {
                if (admissions == null) { return null; }
                return admissions.Select(a => new VisitGroupClient(this, a) { IsSelected = carePlan.SelectAllClientsOnStart }).ToList();
            }

            // An inner join on AdmissionUID, so only admissions present in both lists appear. Each
            // schedule StartTime is added as seconds to local midnight of the visit's start date;
            // e.g. 32400 gives 09:00 that day. The scheduled time is null when no start tick
            // exists.
            List<VisitGroupClient> getGroupClientsFromScheduleGroupAdmissions(List<ScheduleGroupAdmission> sgas, List<AdmissionInfo> admissions)
            {
                return sgas.Join(admissions, sga => sga.AdmissionUID, a => a.AdmissionUID, (sga, a) =>
                {
                    return new VisitGroupClient(this, a)
                    {
                        IsSelected = carePlan.SelectAllClientsOnStart,
                        ScheduledStartTime = StartTimeUTCValue?.ToLocalTime().Date.AddSeconds(sga?.StartTime ?? 0),
                        ScheduledDuration = sga?.Duration ?? 0,
                        ServiceUID = sga?.ServiceUID ?? 0
                    };
                }).ToList();
            }
        }

        /// <summary>
        /// Returns null for a ScheduleItemUID of 0 or less without querying.
        /// </summary>
        public ScheduleItem GetScheduleItem()
        {
            if (ScheduleItemUID <= 0) { return null; }
            return ScheduleItemFactory.GetForScheduleItemUID(db, EnterpriseUID, ScheduleItemUID);
        }


        /// <summary>
        /// Cache for GroupClients; filled by the loader, InitializeGroupClients or the setter.
        /// </summary>
        [JsonIgnore]
        List<VisitGroupClient> _GroupClients = null;
        /// <summary>
        /// Loads saved group clients by visit Id only for group visits; for other visits it returns
        /// the cache, which is null unless set.
        /// </summary>
        [Ignore]
        public List<VisitGroupClient> GroupClients
        {
            get
            {
                if ((_GroupClients == null) && IsGroup)
                {
                    var database = Locator.Current.GetService<IDatabaseConnection>();
                    _GroupClients = VisitGroupClientFactory.GetForVisitID(database, Id);
                }

                return _GroupClients;
            }
            set
            {
                _GroupClients = value;
            }
        }

        /// <summary>
        /// Cache for the group's admissions that are not part of this visit.
        /// </summary>
        List<AdmissionInfo> _GroupClientsNotIncludedInThisVisit = null;
        [Ignore]
        [JsonIgnore]
        public List<AdmissionInfo> GroupClientsNotIncludedInThisVisit
        {
            get
            {
                if ((_GroupClientsNotIncludedInThisVisit == null) && IsGroup)
                {
                    var database = Locator.Current.GetService<IDatabaseConnection>();

                    var groupClients = ClientFactory.GetGroupClients(database, ClientUID, EnterpriseUID);

                    // When GroupClients is null, the "?? true" makes every member count as
                    // included, so the list is empty.
                    _GroupClientsNotIncludedInThisVisit = groupClients.Where(c => !(GroupClients?.Any(vc => vc.ClientUID == c.ClientUID) ?? true)).ToList();
                }

                return _GroupClientsNotIncludedInThisVisit;
            }
        }



        /// <summary>
        /// Stores the worker's name as "Last, First".
        /// </summary>
        public void InitializeWorker(int workerUID, string firstName, string lastName, int enterpriseUID)
        {
            WorkerUID = workerUID;
            WorkerName = lastName + ", " + firstName;
            EnterpriseUID = enterpriseUID;
        }

        public string WorkerName { get; set; } = "";

        /// <summary>
        /// Looks up the client and copies its display name. If no client is found, only ClientUID
        /// is set.
        /// </summary>
        public void InitializeClient(IDatabaseConnection database, int clientUID, int enterpriseUID)
        {
            ClientUID = clientUID;

            var client = ClientFactory.GetClient(database, clientUID, enterpriseUID);

            if (client != null)
            {
                ClientName = client.DisplayName;

                // IsGroup is only ever set to true here, never reset to false.
                if (client.ClientType == Client.ClientTypes.Group)
                {
                    IsGroup = true;
                }
            }
        }

        /// <summary>
        /// Same as the lookup overload but takes an already loaded client; client must not be null.
        /// </summary>
        public void InitializeClient(Client client)
        {
            ClientUID = client.ClientUID;
            ClientName = client.DisplayName;

            if (client.ClientType == Client.ClientTypes.Group)
            {
                IsGroup = true;
            }
        }

        /// <summary>
        /// Merges the care plan's standard tasks into TaskCodes: existing matches are updated in
        /// place and the rest are appended. Each task gets its 1-based position as order number.
        /// For non-group visits, tasks also get the utilization frequency as of VisitStart. Any
        /// exception is reported to the error tracker instead of thrown, and an all-properties
        /// notification is raised either way.
        /// </summary>
        public void InitializeTaskCodes(ICarePlan carePlan)
        {
            try
            {
                if (carePlan != null)
                {


                    // Group clients are set up first, with the same care plan.
                    if (IsGroup)
                    {
                        InitializeGroupClients(ClientUID, EnterpriseUID, carePlan);
                    }

                    if (carePlan.StandardTasks != null)
                    {
                        var alreadyInThere = false;
                        Int16 orderNum = 0;
                        CarePlanTaskUtilization utilized = null;
                        var database = Locator.Current.GetService<IDatabaseConnection>();

                        var taskUtilization = new List<CarePlanTaskUtilization>();

                        // Utilization is only read for non-group visits that have started and have
                        // a positive AdmissionCarePlanUID; otherwise the list stays empty.
                        if (!IsGroup)
                        {
                            if (VisitStart.HasValue && (AdmissionCarePlanUID > 0))
                            {
                                taskUtilization = CarePlanTaskUtilizationFactory.GetForAdmissionCarePlanUID(database, AdmissionCarePlanUID, EnterpriseUID, VisitStart.Value);
                            }
                            else
                            {
                                taskUtilization = new List<CarePlanTaskUtilization>();
                            }
                        }

                        // orderNum counts from 1 in the care plan's task order and is written into
                        // each matched or new task.
                        foreach (var ct in carePlan.StandardTasks)
                        {
                            var act = ct as AdmissionCarePlanTask;
                            alreadyInThere = false;
                            orderNum++;

                            if (!IsGroup)
                            {
                                utilized = taskUtilization.Where(x => x.TaskCodeUID == ct.TaskCodeUID).FirstOrDefault();
                            }

                            // A fresh utilization object stands in when none matches, so
                            // ActualFrequency can be read without a null check.
                            if (utilized == null)
                            {
                                utilized = new CarePlanTaskUtilization();
                            }
                            foreach (var vct in TaskCodes)
                            {
                                // An existing task matches when its AdmissionCarePlanTaskUID is
                                // positive and equals the care plan task's own, or when it has no
                                // such UID (null or 0) and shares the TaskCodeUID. The first match
                                // wins.
                                if (((vct.AdmissionCarePlanTaskUID > 0) && ((vct.AdmissionCarePlanTaskUID == act?.AdmissionCarePlanTaskUID))) || (((vct.AdmissionCarePlanTaskUID ?? 0) == 0) && (vct.TaskCodeUID == ct.TaskCodeUID)))
                                {
                                    vct.UpdateFromCarePlanTask(ct, orderNum, utilized.ActualFrequency);
                                    alreadyInThere = true;
                                    break;
                                }
                            }
                            // Unmatched care plan tasks are appended, so calling this again with
                            // the same plan updates in place rather than duplicating.
                            if (!alreadyInThere)
                            {
                                TaskCodes.Add(ct.ToVisitTask(orderNum, utilized.ActualFrequency));
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                EltaNix.Common.Utilities.ExceptionHandler.TrackError(ex);
            }
            // Raised even after a caught exception, so views refresh with whatever state was
            // reached.
            OnPropertyChanged(null);
        }

        /// <summary>
        /// Records clock-in as now: UTC ticks, local time and a whole-hour offset.
        /// </summary>
        public void SetStartTime()
        {
            // Clears cached culture and time-zone data so that ToLocalTime reflects a time-zone
            // change on the device.
            CultureInfo.CurrentCulture.ClearCachedData();
            var utc = DateTime.UtcNow;
            StartTimeUTCValue = utc;
            VisitStart = utc.ToLocalTime();
            // Keeps only the Hours component of local minus UTC; e.g. local 04:00 for 09:00 UTC
            // gives -5.
            TimezoneOffset = (VisitStart.Value - utc).Hours;
        }

        /// <summary>
        /// Records clock-out from a UTC time, with its local time and whole-hour offset.
        /// </summary>
        public void SetEndTime(DateTime utc)
        {
            CultureInfo.CurrentCulture.ClearCachedData();
            // The end must be strictly after the start tick, or an exception is thrown and nothing
            // changes; with no start recorded (0), any positive time passes.
            if (utc.Ticks > StartTimeUTC)
            {
                EndTimeUTCValue = utc;
                VisitEnd = utc.ToLocalTime();
                TimezoneOffsetEnd = (VisitEnd.Value - utc).Hours;
            }
            else
            {
                throw new Exception("End Time Before Start Time");
            }
        }

        /// <summary>
        /// Right arrow while the start time is not modified, down arrow once it is;
        /// ModifyClockOutIcon does the same for the end.
        /// </summary>
        [Ignore]
        [JsonIgnore]
        public string ModifyClockInIcon
        {
            get
            {
                if (!IsStartTimeModified)
                {
                    return "rightarrow.png";
                }
                else
                {
                    return "downarrow.png";
                }
            }
        }

        [Ignore]
        [JsonIgnore]
        public string ModifyClockOutIcon
        {
            get
            {
                if (!IsEndTimeModified)
                {
                    return "rightarrow.png";
                }
                else
                {
                    return "downarrow.png";
                }
            }
        }

        /// <summary>
        /// Picks the status icon. NoEVV is ok only with both local times recorded, Cancelled is
        /// always an exception and Completed is always ok. Any other state is an exception when
        /// overdue, shows started when begun within the last day without an end, and is otherwise
        /// an exception.
        /// </summary>
        [Ignore]
        [JsonIgnore]
        public string StatusIcon
        {
            get
            {
                var fileName = "visitstatusok.png";
                switch (EVVState)
                {
                    // A non-mobile visit needs both VisitStart and VisitEnd to count as ok.
                    case EVVStates.NoEVV:
                        if ((VisitStart.HasValue) && (VisitEnd.HasValue))
                        {
                            fileName = "visitstatusok.png";
                        }
                        else
                        {
                            fileName = "visitstatusexception.png";
                        }
                        break;
                    case EVVStates.Cancelled:
                        fileName = "visitstatusexception.png";
                        break;
                    case EVVStates.Completed:
                        fileName = "visitstatusok.png";
                        break;
                    // E.g. state Started, begun 3 hours ago with no end tick: not an exception
                    // visit, so the started icon is used.
                    default:
                        if (IsExceptionVisit)
                        {
                            fileName = "visitstatusexception.png";
                        }
                        else if ((EndTimeUTC <= 0) && (StartTimeUTC > 0))
                        {
                            // StartTimeUTCValue is known to have a value here because StartTimeUTC
                            // is positive.
                            if (StartTimeUTCValue.Value < DateTime.UtcNow.AddDays(-1))
                            {
                                fileName = "visitstatusexception.png";
                            }
                            else
                            {
                                fileName = "visitstatusstarted.png";
                            }
                        }
                        else
                        {
                            fileName = "visitstatusexception.png";
                        }
                        break;
                }
                return fileName;
            }
        }

        /// <summary>
        /// Status text followed by the current and synced versions in parentheses.
        /// </summary>
        [Ignore]
        [JsonIgnore]
        public string StatusDescriptionAndVersion
        {
            get
            {
                return $"{StatusDescription} ({CurrentVersion} {SyncVersion})";
            }
        }

        /// <summary>
        /// Maps EVVState to display text; both pending-signature states read "Signature".
        /// </summary>
        [Ignore]
        [JsonIgnore]
        public string StatusDescription
        {
            get
            {
                var status = "";
                switch (EVVState)
                {
                    case EVVStates.PendingClientSignature:
                    case EVVStates.PendingWorkerSignature:
                        status = "Signature";
                        break;
                    case EVVStates.SelectCarePlan:
                        status = "New Visit - Select Care Plan";
                        break;
                    case EVVStates.SelectClient:
                        status = "New Visit - Select Client";
                        break;
                    case EVVStates.SelectTasks:
                        status = "Select Tasks";
                        break;
                    case EVVStates.Ending:
                        status = "Ending";
                        break;
                    case EVVStates.Started:
                        status = "In Progress";
                        break;
                    case EVVStates.NoEVV:
                        status = "Not Mobile Visit";
                        break;
                    // Other states show their enum name, e.g. "Completed", "Loading" or
                    // "Exception".
                    default:
                        status = EVVState.ToString();
                        break;
                }
                return status;
            }
            // Empty setter; assignments are ignored and the text always comes from EVVState.
            set
            {
            }
        }

        /// <summary>
        /// True for a visit still in a pending state whose UTC start is more than one day ago.
        /// </summary>
        [Ignore]
        [JsonIgnore]
        public bool IsExceptionVisit
        {
            get
            {
                if (IsPendingCompletion)
                {
                    // With no start tick, the comparison involves a null and is false, so such a
                    // visit is never an exception here.
                    if (StartTimeUTCValue < DateTime.UtcNow.AddDays(-1))
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// True for the states between clock-in and completion: Started, Ending, SelectTasks and
        /// both pending-signature states.
        /// </summary>
        [Ignore]
        [JsonIgnore]
        public bool IsPendingCompletion
        {
            get
            {
                var result = false;
                switch (EVVState)
                {
                    case EVVStates.Started:
                    case EVVStates.Ending:
                    case EVVStates.SelectTasks:
                    case EVVStates.PendingClientSignature:
                    case EVVStates.PendingWorkerSignature:
                        result = true;
                        break;
                }
                return result;
            }
        }

        /// <summary>
        /// Requires both a start tick and a positive AdmissionUID.
        /// </summary>
        [Ignore]
        [JsonIgnore]
        public bool IsStarted
        {
            get
            {
                return (StartTimeUTC > 0) && (AdmissionUID > 0);
            }
        }

        /// <summary>
        /// Based only on the end tick, not on VisitEnd or EVVState.
        /// </summary>
        [Ignore]
        [JsonIgnore]
        public bool IsEnded
        {
            get
            {
                return (EndTimeUTC > 0);
            }
        }

        /// <summary>
        /// Prefers the modified start and otherwise uses the recorded one; the empty setter ignores
        /// assignments, as do the similar display properties below.
        /// </summary>
        [Ignore]
        [JsonIgnore]
        public string FormattedStartTime
        {
            get
            {
                return ModifiedStartTime.HasValue ? ModifiedStartTime.Value.ToString("ddd MMM dd hh:mm tt") : SystemFormattedStartTime;
            }
            set
            {
            }
        }

        /// <summary>
        /// Short form with day name and time only, preferring the modified start.
        /// </summary>
        [Ignore]
        [JsonIgnore]
        public string SimpleStartTime
        {
            get
            {
                var dateString = ModifiedStartTime.HasValue ? ModifiedStartTime.Value.ToString("ddd hh:mm tt")
                    : SimpleSystemFormattedStartTime;

                return $"{dateString}";
            }
            set
            {
            }
        }

        /// <summary>
        /// Shows the recorded end, ignoring any modified end, or "Pending" while no end tick
        /// exists.
        /// </summary>
        [Ignore]
        [JsonIgnore]
        public string EndTimeDisplay
        {
            get
            {

                if (EndTimeUTC > 0)
                {
                    return SystemFormattedEndTime;
                }
                else
                {
                    return "Pending";
                }
            }
            set
            {
            }
        }

        /// <summary>
        /// Prefers the UTC tick converted to local time, then VisitStart, then an empty string.
        /// </summary>
        [Ignore]
        [JsonIgnore]
        public string SystemFormattedStartTime
        {
            get
            {
                if (StartTimeUTC > 0)
                {
                    return StartTimeUTCValue.Value.ToLocalTime().ToString("ddd MMM dd hh:mm tt");
                }
                else if (VisitStart.HasValue)
                {
                    return VisitStart.Value.ToString("ddd MMM dd hh:mm tt");
                }
                else
                {
                    return string.Empty;
                }
            }
            set
            {
            }
        }

        /// <summary>
        /// Same source order as SystemFormattedStartTime, in the short day-and-time format.
        /// </summary>
        [Ignore]
        [JsonIgnore]
        public string SimpleSystemFormattedStartTime
        {
            get
            {
                if (StartTimeUTC > 0)
                {
                    return StartTimeUTCValue.Value.ToLocalTime().ToString("ddd hh:mm tt");
                }
                else if (VisitStart.HasValue)
                {
                    return VisitStart.Value.ToString("ddd hh:mm tt");
                }
                else
                {
                    return string.Empty;
                }
            }
            set
            {
            }
        }

        /// <summary>
        /// Prefers the modified end and otherwise uses the recorded one.
        /// </summary>
        [Ignore]
        [JsonIgnore]
        public string FormattedEndTime
        {
            get
            {
                return ModifiedEndTime.HasValue ? ModifiedEndTime.Value.ToString("ddd MMM dd hh:mm tt") : SystemFormattedEndTime;
            }
            set
            {
            }
        }

        /// <summary>
        /// Prefers the UTC end tick converted to local time, then VisitEnd, then an empty string.
        /// </summary>
        [Ignore]
        [JsonIgnore]
        public string SystemFormattedEndTime
        {
            get
            {
                if (EndTimeUTC > 0)
                {
                    return EndTimeUTCValue.Value.ToLocalTime().ToString("ddd MMM dd hh:mm tt");
                }
                else if (VisitEnd.HasValue)
                {
                    return VisitEnd.Value.ToString("ddd MMM dd hh:mm tt");
                }
                else
                {
                    return string.Empty;
                }
            }
            set
            {
            }
        }

        /// <summary>
        /// Finished visits (Completed or NoEVV) show their end time, and all others show their
        /// status text.
        /// </summary>
        [Ignore]
        [JsonIgnore]
        public string FormattedEndTimeOrStatus
        {
            get
            {
                if (EVVState == EVVStates.Completed)
                {
                    return FormattedEndTime;
                }
                else if (EVVState == EVVStates.NoEVV)
                {
                    return FormattedEndTime;
                }
                else
                {
                    return StatusDescription;
                }
            }
        }

        /// <summary>
        /// Checks the cache only and never loads tasks, so it is false before TaskCodes has been
        /// read or set.
        /// </summary>
        public bool HasTaskCodes()
        {
            return _TaskCodes?.Count > 0;
        }

        /// <summary>
        /// Checks the cache only and never loads group clients.
        /// </summary>
        public bool HasGroupClients()
        {
            return _GroupClients?.Count > 0;
        }

        /// <summary>
        /// New visits start in Loading with a fresh Id.
        /// </summary>
        public Visit()
        {
            // _EVVState already defaults to Loading (0), so this assignment raises no
            // notification.
            EVVState = EVVStates.Loading;
            Id = Guid.NewGuid();
        }
    }
}
