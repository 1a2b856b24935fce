/*
 * Edits the scores recorded against one visit task while its visit has not ended. The view model
 * loads the scoring-method values for the task's intervention and wraps each stored score in a
 * ScoreEditModel row. Each row reads its options, edit permission and visit dates back from its
 * owning view model, and calls RefreshViews when its selection changes so CanAddScore and CanSave
 * are re-read. Saving copies the rows onto the task's score list, sets the task status, persists
 * the task, sends a VisitTaskScoreSavedMessage and refreshes the label view model.
 */
using System.Collections.ObjectModel;
using IxnoTo.EltaNix.Common.Extensions;
using IxnoTo.EltaNix.Models.Clients;
using IxnoTo.EltaNix.Models.Visits;
using IxnoTo.EltaNix.Views.Visits;
using CommunityToolkit.Mvvm.Messaging;

namespace IxnoTo.EltaNix.ViewModels.Visits
{
    public class VisitScoreTaskViewModel : BaseViewModel
    {
        private VisitScoreTaskViewModel()
        {
        }

        public VisitScoreTaskViewModel(Visit visit, VisitTask visitTask, ScoreLabelVM labelVM)
        {
            Visit = visit;
            VisitTask = visitTask;
            ScoreLabelVM = labelVM;
            // LoadScoringMethodValues must run before InitScores, because each row built from a
            // stored score looks up its SelectedValue in ScoringMethodValues.
            Init();
        }
        
        
        private void Init()
        {
            LoadScoringMethodValues();
            InitScores();
            RefreshViews();
        }

        public Visit Visit { get; set; }
        /// <summary>
        /// False when Visit is null as well as when the visit has ended.
        /// </summary>
        public bool CanEdit => Visit?.IsEnded == false;

        public bool NotCanEdit => !CanEdit;
        public string Title => VisitTask?.Description;

        /// <summary>
        /// Without the multiple-scores flag, a score can be added only while the list is empty.
        /// </summary>
        public bool CanAddScore => CanEdit && (_AllowMultipleTaskScores || !Scores.Any());

        public VisitTask VisitTask { get; set; }
        public ScoreLabelVM ScoreLabelVM { get; set; }

        /// <summary>
        /// Searches every goal for the intervention matching this task; with no goals or no match
        /// the flag is false.
        /// </summary>
        bool _AllowMultipleTaskScores =>
            Visit?.Goals?.SelectMany(i => i.Interventions)
                .FirstOrDefault(i => i.AdmissionCarePlanInterventionUID == VisitTask?.AdmissionCarePlanInterventionUID)
                ?.AllowMultipleTaskScores == true;


        /// <summary>
        /// Saving needs at least one row, and every row must have a value chosen.
        /// </summary>
        public bool CanSave => CanEdit && Scores?.Any() == true &&
                               Scores.All(s => s.SelectedValue != null);

        public List<CarePlanInterventionScoringMethodValue> ScoringMethodValues { get; set; }
        public ObservableCollection<ScoreEditModel> Scores { get; set; }

        /// <summary>
        /// New rows go to the top of the list.
        /// </summary>
        public Command AddScoreCommand => new Command(() =>
            {
                Scores.Insert(0, new ScoreEditModel(this));
                RefreshViews();
            },
            () => CanAddScore);

        public Command SaveCommand => new Command(() =>
        {
            // Drops stored scores that no row references any more, i.e. rows the user deleted.
            VisitTask.Scores.FindAll(s => !Scores.Any(m => m.VisitTaskScoreID == s.ID))
                .ForEach(r => VisitTask.Scores.Remove(r));

            // A row with Guid.Empty was never loaded from a stored score, so it gets a fresh
            // entity appended to the task; other rows are matched by ID.
            VisitTaskScore? getScoreEntity(Guid id)
            {
                if (id == Guid.Empty)
                {
                    var score = new VisitTaskScore();
                    VisitTask.Scores.Add(score);
                    return score;
                }

                return VisitTask.Scores.FirstOrDefault(s => s.ID == id);
            }

            // Each row copies its note, value and date into its entity; a row whose ID matches
            // nothing is skipped by the null check.
            Scores.ToList().ForEach(s => getScoreEntity(s.VisitTaskScoreID)?.Pipe(s.UpdateEntity));
            VisitTask.Status = Scores.Any() ? VisitTask.Statuses.Yes : VisitTask.Statuses.No;
            VisitTaskFactory.InsertOrUpdate(VisitTask);
            WeakReferenceMessenger.Default.Send(new VisitTaskScoreSavedMessage(VisitTask));
            ScoreLabelVM?.Refresh();
        });


        public string TaskDetails => VisitTask?.TaskDetails;

        public bool HasTaskDetails => TaskDetails.NotNullOrEmpty();

        /// <summary>
        /// Falls back from the modified start, to the stored UTC start in local time, to the
        /// current time.
        /// </summary>
        public DateTime VisitStartDate =>
            Visit?.ModifiedStartTime ?? Visit?.StartTimeUTCValue?.ToLocalTime() ?? DateTime.Now;

        public DateTime VisitEndDate => Visit?.ModifiedEndTime ?? Visit?.EndTimeUTCValue?.ToLocalTime() ?? DateTime.Now;


        private void LoadScoringMethodValues()
        {
            var scoringMethodUID =
                Visit?.Goals?.SelectMany(g => g.Interventions)
                    .FirstOrDefault(i => i.AdmissionCarePlanInterventionUID == VisitTask.AdmissionCarePlanInterventionUID)
                    ?.ScoringMethodUID ?? 0;

            // A UID of 0, from no matching intervention or none set, gives an empty option list
            // without calling the factory.
            ScoringMethodValues = scoringMethodUID > 0
                ? CarePlanInterventionScoringMethodFactory.GetForScoringMethodUID(scoringMethodUID).Values
                : new List<CarePlanInterventionScoringMethodValue>();
        }


        private void InitScores()
        {
            var scores = VisitTask?.Scores?.Select(s => new ScoreEditModel(this, s)) ??
                         Enumerable.Empty<ScoreEditModel>();
            Scores = new ObservableCollection<ScoreEditModel>(scores);

            // Always leaves one blank row to fill in; its Guid.Empty ID makes it a new entity on
            // save.
            if (!Scores.Any())
            {
                Scores.Add(new ScoreEditModel(this));
            }
        }

        public void RefreshViews()
        {
            // A null property name signals that all properties changed, so bindings re-read every
            // computed flag.
            OnPropertyChanged(null);
        }

        public void DeleteScore(ScoreEditModel score)
        {
            Scores.Remove(score);
            RefreshViews();
        }
    }

    public class ScoreEditModel
    {
        VisitScoreTaskViewModel ViewModel { get; set; }
        public DateTime Date { get; set; } = DateTime.Now;

        ScoreEditModel()
        {
        }

        /// <summary>
        /// With no score the row keeps Guid.Empty and the current time; stored dates are UTC and
        /// shown in local time.
        /// </summary>
        public ScoreEditModel(VisitScoreTaskViewModel vm, VisitTaskScore? score = null)
        {
            ViewModel = vm;
            if (score != null)
            {
                VisitTaskScoreID = score.ID;
                Note = score.Note;
                // If no option matches the stored UID, SelectedValue stays null and CanSave is
                // false.
                SelectedValue =
                    ScoringMethodValueOptions?.FirstOrDefault(o =>
                        o.CarePlanInterventionScoringMethodValueUID == score.CarePlanInterventionScoringMethodValueUID);
                Date = score.Date.ToLocalTime();
            }
        }

        public List<CarePlanInterventionScoringMethodValue> ScoringMethodValueOptions => ViewModel.ScoringMethodValues;
        public Guid VisitTaskScoreID { get; set; }

        public string Note { get; set; }

        public DateTime DateOnly
        {
            get => Date.Date;
            // Replaces the day but keeps hour and minute: 3/4 14:25:30 set to 3/5 becomes 3/5
            // 14:25, dropping seconds.
            set => Date = value.Date.AddHours(TimeOnly.Hour).AddMinutes(TimeOnly.Minute);
        }

        public DateTime TimeOnly
        {
            get => Date;
            // Replaces the time but keeps the day: 3/5 14:25 set to 09:10 becomes 3/5 09:10.
            set => Date = DateOnly.AddHours(value.Hour).AddMinutes(value.Minute);
        }


        /// <summary>
        /// Month/day with 12-hour time and designator, e.g. 3/5 02:25 PM.
        /// </summary>
        public string DisplayDate => Date.ToString("M/d hh:mm tt");

        CarePlanInterventionScoringMethodValue? _SelectedValue;

        public CarePlanInterventionScoringMethodValue? SelectedValue
        {
            get => _SelectedValue;
            set
            {
                _SelectedValue = value;
                // Lets the parent re-evaluate CanSave after each selection.
                ViewModel.RefreshViews();
            }
        }

        public void UpdateEntity(VisitTaskScore score)
        {
            score.Note = Note;
            // No selection is written as 0.
            score.CarePlanInterventionScoringMethodValueUID = SelectedValue?.CarePlanInterventionScoringMethodValueUID ?? 0;
            score.Date = Date.ToUniversalTime();
        }

        public bool CanEdit => ViewModel.CanEdit;

        public DateTime VisitStartDate => ViewModel.VisitStartDate;
        public DateTime VisitEndDate => ViewModel.VisitEndDate;
        /// <summary>
        /// True when the visit's start and end fall on different calendar days.
        /// </summary>
        public bool VisitSpansDate => (VisitEndDate.Date != VisitStartDate.Date);
        public bool NotVisitSpansDate => !VisitSpansDate;
        public Command DeleteCommand => new Command(() => ViewModel.DeleteScore(this));
    }

    public class VisitTaskScoreSavedMessage
    {
        public VisitTaskScoreSavedMessage()
        {
        }

        public VisitTaskScoreSavedMessage(VisitTask visitTask)
        {
            VisitTask = visitTask;
        }

        public VisitTask VisitTask { get; private set; }
    }
}
