/*
 * Models one scheduled visit as a SQLite row, a server JSON payload and a bindable view model at
 * once. Id and SyncID share one Guid, so the database sees a primary key and JSON sees SyncID.
 * Group admissions are persisted as a JSON string column that mirrors an unstored list. Display
 * properties derive colors, icons and text from ScheduleStatus, the dates, Duration and the
 * preferences. Whether a visit can start depends on state set from outside: ScheduleWindow bounds
 * the allowed time around StartDate, and setting IsInRange records the GPS check that CanStart
 * requires. The setters raise OnPropertyChanged so bound views refresh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SQLite;
using IxnoTo.EltaNix.Common;
using IxnoTo.EltaNix.Common.Extensions;
using Newtonsoft.Json;

namespace IxnoTo.EltaNix.Models.Scheduling
{
    public class ScheduleItem : BaseEntityModel
    {
        /// <summary>
        /// _IsInRange starts true, so an item reads as in range before any GPS result arrives;
        /// CheckedGPSRange is what tells a real result from the default.
        /// </summary>
        [JsonIgnore] private bool _IsInRange = true;
        [JsonIgnore] private long _GeofenceDistance = 0;
        [JsonIgnore] private string _DistanceToRange = "";

        public ScheduleItem()
        {
        }

        /// <summary>
        /// Newtonsoft and sqlite-net store this as its integer value by default, so changing these
        /// numbers changes how saved and received items are read.
        /// </summary>
        public enum ScheduleStatuses
        {
            PendingAssignment = 0, Scheduled = 1, Hold = 2, Started = 3, Completed = 4, Deleted = 5
        }

        /// <summary>
        /// Primary key for SQLite but hidden from JSON; it forwards to SyncID, which is serialized
        /// but not stored.
        /// </summary>
        [PrimaryKey, JsonIgnore]
        public Guid Id
        {
            get { return SyncID; }
            set { SyncID = value; }
        }

        [Ignore]
        public Guid SyncID { get; set; }

        [JsonIgnore]
        public int EnterpriseUID { get; set; }

        public int AdmissionUID { get; set; }

        public int ClientUID { get; set; }

        [Indexed]
        public int WorkerUID { get; set; }

        public long ScheduleItemUID { get; set; }

        public short AdmissionStatus { get; set; }

        public short WorkerStatus { get; set; }

        public ScheduleStatuses ScheduleStatus { get; set; }

        public DateTime? StartDate { get; set; }

        public DateTime? EndDate { get; set; }

        public decimal Duration { get; set; }

        public int UserUID { get; set; }

        public int ServiceUID { get; set; }

        public int ServiceTypeUID { get; set; }

        public int AdmissionCarePlanUID { get; set; }

        public int ScheduleRecurrenceUID { get; set; }

        public int ScheduleRecurrenceItemUID { get; set; }

        public int CarePlanUID { get; set; }

        public string Notes { get; set; }

        public string CareGiverNotes { get; set; }

        public string CarePlanDescription { get; set; }

        [JsonIgnore]
        public bool StartedThisDevice { get; set; }

        public string ClientName { get; set; }

        public string WorkerName { get; set; }

        /// <summary>
        /// Persisted column carrying the group admissions as JSON, since SQLite ignores the list
        /// itself. A null or empty list reads as null, and a null or whitespace string sets the
        /// list to null, so an empty list comes back as null after a save and reload.
        /// </summary>
        [JsonIgnore]
        public string ScheduleGroupAdmissionsJson
        {
            get
            {
                if (this.ScheduleGroupAdmissions?.Any() == true)
                {
                    return JsonConvert.SerializeObject(this.ScheduleGroupAdmissions);
                }

                return null;
            }

            set
            {
                this.ScheduleGroupAdmissions = !string.IsNullOrWhiteSpace(value) ? JsonConvert.DeserializeObject<List<ScheduleGroupAdmission>>(value) : null;
            }
        }

        [Ignore]
        public List<ScheduleGroupAdmission> ScheduleGroupAdmissions { get; set; }

        /// <summary>
        /// Maps the status to a row color; PendingAssignment, Deleted and any other value fall
        /// through to white.
        /// </summary>
        [Ignore]
        [JsonIgnore]
        public Microsoft.Maui.Graphics.Color BackgroundColor
        {
            get
            {
                switch (this.ScheduleStatus)
                {
                    case ScheduleStatuses.Completed:
                        return Definitions.DarkGreen;

                    case ScheduleStatuses.Scheduled:
                        return Definitions.Navy;

                    case ScheduleStatuses.Started:
                        return Definitions.LightBlue;

                    case ScheduleStatuses.Hold:
                        return Definitions.Orange;

                    default:
                        return Definitions.White;
                }
            }
        }

        /// <summary>
        /// White text for Scheduled and Completed, black for every other status.
        /// </summary>
        [Ignore]
        [JsonIgnore]
        public Microsoft.Maui.Graphics.Color TextColor
        {
            get
            {
                switch (this.ScheduleStatus)
                {
                    case ScheduleStatuses.Scheduled:
                    case ScheduleStatuses.Completed:
                        return Definitions.White;

                    default:
                        return Definitions.Black;
                }
            }
        }

        [Ignore]
        public bool Delete { get; set; }

        [Ignore]
        public bool Changed { get; set; }

        /// <summary>
        /// True only for Scheduled items. A ScheduleWindow of zero or less means no time limit;
        /// otherwise StartDate must lie within that many hours either side of now, inclusive.
        /// Example: a window of 2 at 10:00 admits starts from 08:00 to 12:00, and a missing
        /// StartDate fails.
        /// </summary>
        [Ignore]
        public bool InScheduleWindow
        {
            get
            {
                var timeInWindow = false;

                if (this.ScheduleStatus == ScheduleStatuses.Scheduled)
                {
                    if (this.ScheduleWindow > 0)
                    {
                        if (this.StartDate.HasValue)
                        {
                            var windowStart = DateTime.Now.AddHours(-this.ScheduleWindow);
                            var windowEnd = DateTime.Now.AddHours(this.ScheduleWindow);

                            if (this.StartDate.Value >= windowStart && this.StartDate.Value <= windowEnd)
                            {
                                timeInWindow = true;
                            }
                        }
                    }
                    else
                    {
                        timeInWindow = true;
                    }
                }

                return timeInWindow;
            }
        }

        /// <summary>
        /// Uses the same window test as InScheduleWindow and also requires a recorded GPS check.
        /// IsInRange itself is not read, so an out-of-range result still allows a start.
        /// </summary>
        [Ignore, JsonIgnore]
        public bool CanStart
        {
            get
            {
                var isValid = false;

                if (this.CheckedGPSRange && this.ScheduleStatus == ScheduleStatuses.Scheduled)
                {
                    if (this.ScheduleWindow > 0)
                    {
                        if (this.StartDate.HasValue)
                        {
                            var windowStart = DateTime.Now.AddHours(-this.ScheduleWindow);
                            var windowEnd = DateTime.Now.AddHours(this.ScheduleWindow);

                            if (this.StartDate.Value >= windowStart && this.StartDate.Value <= windowEnd)
                            {
                                isValid = true;
                            }
                        }
                    }
                    else
                    {
                        isValid = true;
                    }
                }

                return isValid;
            }
        }

        /// <summary>
        /// Hours either side of StartDate. It is neither stored nor serialized, so it stays 0 (no
        /// limit) until code sets it.
        /// </summary>
        [Ignore, JsonIgnore]
        public double ScheduleWindow { get; set; }

        /// <summary>
        /// Shows the month abbreviation, a two-digit day and a zero-padded 12-hour time with an
        /// AM/PM marker under the current culture; a missing StartDate gives an empty string.
        /// </summary>
        [Ignore, JsonIgnore]
        public string FormattedStartDate
        {
            get
            {
                if (this.StartDate.HasValue)
                {
                    return this.StartDate.Value.ToString("MMM dd hh:mm tt");
                }

                return "";
            }
        }

        /// <summary>
        /// A null StartDate or EndDate contributes an empty piece while the " - " separator always
        /// appears; the end shows only its time of day.
        /// </summary>
        [JsonIgnore]
        public string FormattedStartAndEnd
        {
            get
            {
                return this.StartDate?.ToString("MMM dd h:mm tt") + " - " + this.EndDate?.ToString("h:mm tt");
            }
        }

        /// <summary>
        /// Whole-hour durations print without decimals and the rest with two places. Example:
        /// Duration 2 gives "(2 hrs)", 1.5 gives "(1.50 hrs)" and 0.25 gives "(0.25 hrs)".
        /// </summary>
        [Ignore]
        public string CarePlanDescriptionAndDuration
        {
            get
            {
                var hours = "";

                if (this.Duration == Math.Floor(this.Duration))
                {
                    hours = Convert.ToInt32(this.Duration).ToString();
                }
                else
                {
                    hours = this.Duration.ToString("###0.00");
                }

                return $"{this.CarePlanDescription} ({hours} hrs)";
            }
        }

        [Ignore, JsonIgnore]
        public List<ClientSchedulingPreference> SchedulingPreferences { get; set; }

        /// <summary>
        /// Lists plain preference descriptions first, separated by commas, then appends all text
        /// preferences, also comma-joined. Example: the description Morning, then the text
        /// preference Call first, then the description No pets build "Morning, No pets, Call
        /// first".
        /// </summary>
        [Ignore, JsonIgnore]
        public string PreferenceInformation
        {
            get
            {
                if (this.SchedulingPreferences?.Count > 0)
                {
                    StringBuilder s = new StringBuilder();
                    var specialInfo = "";

                    foreach (var pref in this.SchedulingPreferences)
                    {
                        // Only description entries add a separator here, because text preferences
                        // collect in specialInfo rather than in the builder.
                        if (s.Length > 0 && string.IsNullOrWhiteSpace(pref.TextPreference))
                        {
                            s.Append(", ");
                        }

                        if (!string.IsNullOrWhiteSpace(pref.TextPreference))
                        {
                            specialInfo += (specialInfo.Length > 0 ? ", " : "") + pref.TextPreference;
                        }
                        else
                        {
                            s.Append(pref.Description);

                        }
                    }

                    if (!string.IsNullOrWhiteSpace(specialInfo))
                    {
                        if (s.Length > 0)
                        {
                            s.Append(", ");
                        }

                        s.Append(specialInfo);
                    }

                    return s.ToString();
                }

                return "";
            }
        }

        [JsonIgnore, Ignore]
        public bool IsInRange
        {
            get
            {
                return this._IsInRange;
            }

            // Any assignment, even of the same value, marks the GPS check as done. The icon, flag
            // and background notifications fire only when the value actually changes.
            set
            {
                this.CheckedGPSRange = true;

                if (this._IsInRange != value)
                {
                    this._IsInRange = value;
                    this.OnPropertyChanged("GeofenceIcon");
                    this.OnPropertyChanged("IsInRange");
                    this.OnPropertyChanged("GPSBackgroundColor");
                }
            }
        }

        [JsonIgnore, Ignore]
        public bool CheckedGPSRange
        {
            get => this._CheckedGPSRange;
            // Raises CanStart as well as GeofenceIcon, because both read this flag; nothing in
            // this class sets it back to false.
            set
            {
                if (this._CheckedGPSRange != value)
                {
                    this._CheckedGPSRange = value;
                    this.OnPropertyChanged(nameof(GeofenceIcon));
                    this.OnPropertyChanged(nameof(CanStart));
                }
            }
        }
        private bool _CheckedGPSRange;

        [JsonIgnore, Ignore]
        public long GeofenceDistance
        {
            get
            {
                return this._GeofenceDistance;
            }
            set
            {
                if (value != this._GeofenceDistance)
                {
                    this._GeofenceDistance = value;
                    OnPropertyChanged(nameof(GeofenceDistance));
                    OnPropertyChanged(nameof(CanStart));
                }

            }
        }

        [JsonIgnore, Ignore]
        public string DistanceToRange
        {
            get
            {
                return this._DistanceToRange;
            }
            set
            {
                // Null is stored as an empty string, so switching between null and an empty string
                // raises no change.
                if (value == null)
                {
                    value = "";
                }

                if (value != this._DistanceToRange)
                {
                    this._DistanceToRange = value;
                    OnPropertyChanged(nameof(DistanceToRange));
                    OnPropertyChanged(nameof(CanStart));
                }

            }
        }

        [JsonIgnore, Ignore]
        public Microsoft.Maui.Graphics.Color GPSBackgroundColor
        {
            get
            {
                if (this.IsInRange)
                {
                    return Definitions.White;
                }
                else
                {
                    return Definitions.LightGray;

                }
            }
        }

        [JsonIgnore, Ignore]
        public string GeofenceIcon
        {
            // A lock shows for any status other than Scheduled and for Scheduled items not yet
            // GPS-checked; once checked, the image follows IsInRange.
            get
            {
                if (this.ScheduleStatus == ScheduleStatuses.Scheduled)
                {
                    if (this.CheckedGPSRange)
                    {
                        if (this.IsInRange)
                        {
                            return "visitstatusok.png";
                        }
                        else
                        {
                            return "warning.png";

                        }
                    }
                    else
                    {
                        return "lock32.png";
                    }
                }
                else
                {
                    return "lock32.png";

                }
            }
        }
    }
}
