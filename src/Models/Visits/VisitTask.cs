/*
 * Persisted, bindable record of one care plan task done, not done or refused during a visit,
 * stored in SQLite and serialized to JSON. Status, StringValue and Notes drive computed flags such
 * as IsChecked, IsNoteRequired and IsNarativeIncomplete, and setters re-notify those dependent
 * properties so bound views refresh. StringValue can hold a decimal hour count that Hours and
 * Minutes split and rebuild. Score entries are loaded lazily through VisitTaskScoreFactory and
 * saved by VisitTaskFactory.
 */
using IxnoTo.EltaNix.Common;
using IxnoTo.EltaNix.Common.Extensions;
using IxnoTo.EltaNix.Models.Clients;
using Newtonsoft.Json;
using SQLite;

namespace IxnoTo.EltaNix.Models.Visits
{
    public class VisitTask : BaseEntityModel
    {
        public enum Statuses
        {
            No = 0,
            Yes = 1,
            Refused = 2
        };

        public enum RefusalReasons
        {
            None = 0,
        };

        private string _Notes;
        [MaxLength(10000)]
        public string Notes
        {
            get => _Notes;
            set
            {
                // Null and empty count as equal, so switching between them raises no events; a
                // null value is stored as empty.
                if ((value ?? "") != (_Notes ?? ""))
                {
                    _Notes = value ?? "";
                    // Notes feeds IsRequiredNoteMissing and the label text, so those are
                    // re-notified too.
                    OnPropertyChanged(nameof(Notes));
                    OnPropertyChanged(nameof(IsNoteRequired));
                    OnPropertyChanged(nameof(IsRequiredNoteMissing));
                    OnPropertyChanged(nameof(NoteRequiredLabelText));
                }
            }
        }

        private string _StringValue;

        private List<VisitTaskScore> _Scores;

        [PrimaryKey]
        [AutoIncrement]
        [JsonIgnore]
        public int VisitTaskID { get; set; }

        [JsonIgnore]
        [Indexed]
        public Guid VisitID { get; set; }

        /// <summary>
        /// JSON writes this Guid under the name VisitTaskID, while the integer local key of that
        /// name is kept out of JSON.
        /// </summary>
        [JsonProperty(nameof(VisitTaskID))]
        public Guid ID { get; set; } = Guid.NewGuid();

        public int? AdmissionCarePlanTaskUID { get; set; }

        public int? AdmissionCarePlanInterventionUID { get; set; }

        public int TaskCodeUID { get; set; }

        [JsonIgnore]
        public string Description { get; set; }

        [JsonIgnore]
        public string CarePlanTaskNotes { get; set; }

        [JsonIgnore]
        public string TaskDetails { get; set; }

        public Statuses Status { get; set; }

        public RefusalReasons RefusalReason { get; set; }

        [MaxLength(10000)]
        public string StringValue { get => _StringValue ?? ""; set {
                if ((value ?? "") != (_StringValue ?? ""))
                {
                    _StringValue = value ?? "";
                    OnPropertyChanged(nameof(StringValue));
                    OnPropertyChanged(nameof(IsNarativeIncomplete));
                }
            }
        }

        public AdmissionCarePlanTask.TaskTypes TaskType { get; set; }

        public decimal NumericValue { get; set; }

        public decimal MinValue { get; set; }

        public decimal MaxValue { get; set; }

        /// <summary>
        /// [Ignore] keeps this out of the SQLite table, though it still serializes to JSON.
        /// </summary>
        [Ignore]
        public short Scale { get; set; }

        public short MaxLength { get; set; }

        public short MinLength { get; set; }

        [Ignore]
        public string Mask { get; set; }

        [Ignore]
        [JsonIgnore]
        public bool IsTask => TaskType == AdmissionCarePlanTask.TaskTypes.Task;

        [Ignore]
        [JsonIgnore]
        public bool IsNumeric => TaskType == AdmissionCarePlanTask.TaskTypes.Numeric;

        [Ignore]
        [JsonIgnore]
        public bool IsDuration => TaskType == AdmissionCarePlanTask.TaskTypes.Duration;

        [Ignore]
        [JsonIgnore]
        public bool IsNarrative => TaskType == AdmissionCarePlanTask.TaskTypes.Narrative;

        [Ignore]
        [JsonIgnore]
        public bool IsScore => TaskType == AdmissionCarePlanTask.TaskTypes.Score;

        public bool IsValueRequired { get; set; }

        /// <summary>
        /// Maps onto Status: true sets Yes and false sets No, so a Refused status reads as
        /// unchecked and is overwritten by any assignment.
        /// </summary>
        public bool IsChecked 
        { 
            get => Status == Statuses.Yes;
            set 
            {
                Status = value ? Statuses.Yes : Statuses.No;
                OnPropertyChanged(nameof(IsChecked));
                OnPropertyChanged(nameof(FrequencyLabel));
                OnPropertyChanged(nameof(IsNoteRequired));
                OnPropertyChanged(nameof(IsRequiredNoteMissing));
                OnPropertyChanged(nameof(NoteRequiredLabelText));
            }
        }

        [Ignore]
        [JsonIgnore]
        public int Hours
        {
            get
            {
                // Parses StringValue as decimal hours and floors it; text that fails to parse
                // gives 0. Example: "2.5" gives 2.
                if (string.IsNullOrWhiteSpace(StringValue))
                    return 0;

                decimal v = 0;

                try
                {
                    Decimal.TryParse(StringValue, out v);
                }
                catch { }

                return Convert.ToInt32(Math.Floor(v));
            }
            set 
            {
                decimal v = 0;

                // Narrative tasks keep free text in StringValue, so hour edits are ignored for
                // them.
                if (IsNarrative)
                    return;

                if (string.IsNullOrWhiteSpace(StringValue))
                    StringValue = "0";

                try
                {
                    if (Decimal.TryParse(StringValue, out v))
                    {
                        // Keeps the fractional part and replaces the whole hours. Example:
                        // StringValue "2.5" with value 3 gives 3 + 0.5 = "3.5".
                        decimal v2 = v - Math.Floor(v);

                        v = Convert.ToDecimal(value) + v2;

                        StringValue = v.ToString();
                    }
                }
                catch { }
            }
        }

        [Ignore]
        [JsonIgnore]
        public int Minutes
        {
            get 
            {
                if (string.IsNullOrWhiteSpace(StringValue))
                    return 0;

                decimal v = 0;

                try
                {
                    Decimal.TryParse(StringValue, out v);
                }
                catch{ }

                // The fraction of an hour times 60, rounded by Convert.ToInt32. Example: "2.5"
                // gives 0.5 * 60 = 30.
                return Convert.ToInt32((v - Math.Floor(v)) * 60);
            }
            set 
            {
                if (IsNarrative)
                    return;

                decimal v = 0;

                if (string.IsNullOrWhiteSpace(StringValue))
                    StringValue = "0";

                try
                {
                    if (Decimal.TryParse(StringValue, out v))
                    {
                        int h = Convert.ToInt32(Math.Floor(v));

                        // Rebuilds decimal hours from the floored whole hours plus value / 60.
                        // Example: "2.5" with value 15 gives 2 + 0.25 = "2.25"; 20 minutes stores
                        // 0.3333… with many digits and reads back as 20 after rounding.
                        StringValue = (h + (Convert.ToDecimal(value)/60.0m)).ToString();
                    }
                }
                catch { }
            }
        }

        [Ignore]
        [JsonIgnore]
        public int ActualFrequency { get; set; }

        [JsonIgnore]
        public string CarePlanFrequency { get; set; }

        [JsonIgnore]
        public string FrequencyDescription { get; set; }

        [Ignore]
        [JsonIgnore]
        public string FullDescription => $"{Description} {ActualFrequency} of {CarePlanFrequency} {FrequencyDescription}";

        [Ignore]
        [JsonIgnore]
        public string FrequencyLabel
        {
            get
            {
                // Shown only when a care plan frequency exists; a checked task counts itself, so 2
                // prior completions display as "3 of …".
                if (!string.IsNullOrWhiteSpace(CarePlanFrequency))
                {
                    if(IsChecked)
                        return $"{ActualFrequency + 1} of {FrequencyDescription}";

                    return $"{ActualFrequency} of {FrequencyDescription}";
                }

                return "";
            }
            set { }
        }

        public short Ordinal { get; set; }

        /// <summary>
        /// Alternates row shading by Ordinal parity, with darker colors under the dark app theme;
        /// even ordinals get Black or White.
        /// </summary>
        public Color BackgroundColor
        {
            get
            {
                if (Microsoft.Maui.Controls.Application.Current.RequestedTheme == AppTheme.Dark)
                {
                    if (this.Ordinal % 2 == 0)
                        return Definitions.Black;

                    return Definitions.DarkGray;
                }
                else
                {

                    if (this.Ordinal % 2 == 0)
                        return Definitions.White;

                    return Definitions.WhiteSmoke;
                }
            }
        }

        [JsonIgnore]
        [Ignore]
        public int SortOrder 
        {  
            get {
                int order = Ordinal;

                // Narrative tasks are pushed after all others by adding 10000; a narrative with
                // ordinal 3 sorts as 10003.
                if (TaskType.Equals(AdmissionCarePlanTask.TaskTypes.Narrative))
                {
                    order = 10000 + Convert.ToInt32(Ordinal);
                }

                return order; 
            } 
        }

        [JsonIgnore]
        [Ignore]
        public TaskNoteRequirementOptions TaskNoteRequirement { get; set; }

        [JsonIgnore]
        [Ignore]
        public bool IsNoteRequired
        {
            get
            {
                bool required = false;

                // Optional and any unlisted option leave the result false.
                switch (TaskNoteRequirement)
                {
                    case TaskNoteRequirementOptions.RequiredOnAll:
                        required = true;
                        break;
                    
                    case TaskNoteRequirementOptions.RequiredOnIncomplete:

                        // Under RequiredOnIncomplete, an unchecked checkbox task or an empty
                        // numeric task needs a note; other task types never do.
                        if (IsTask && !IsChecked)
                        {
                            required = true;
                        }

                        if (IsNumeric && string.IsNullOrWhiteSpace(StringValue))
                        {
                            required = true;
                        }

                        break;

                    case TaskNoteRequirementOptions.Optional:
                        break;
                }

                return required;
            }
        }

        [JsonIgnore]
        [Ignore]
        public bool IsRequiredNoteMissing => IsNoteRequired && string.IsNullOrWhiteSpace(Notes);

        [JsonIgnore]
        [Ignore]
        public string NoteRequiredLabelText => IsRequiredNoteMissing ? " (Required)" : "";

        /// <summary>
        /// A non-empty narrative whose length IsInRange rejects for MinLength to Int16.MaxValue is
        /// incomplete; empty text makes both this and HasValidNarative false.
        /// </summary>
        [JsonIgnore]
        [Ignore]
        public bool IsNarativeIncomplete => IsNarrative && !string.IsNullOrEmpty(StringValue) && !StringValue.Length.IsInRange(MinLength, Int16.MaxValue);

        [JsonIgnore]
        [Ignore]
        public bool HasValidNarative => IsNarrative && !string.IsNullOrEmpty(StringValue) && StringValue.Length.IsInRange(MinLength, Int16.MaxValue);

        [Ignore]
        public List<VisitTaskScore> Scores 
        { 
            get
            {
                // Loaded once and cached. Only score tasks already saved (VisitTaskID above zero)
                // query the database, by the Guid ID rather than the integer key; others start
                // with an empty list that callers can fill before saving.
                if(_Scores == null)
                {
                    _Scores = IsScore && VisitTaskID > 0 ? VisitTaskScoreFactory.GetForVisitTaskID(ID) : new List<VisitTaskScore>();    
                }

                return _Scores;
            }
        }
    }
}
