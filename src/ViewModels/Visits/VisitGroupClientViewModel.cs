/*
 * Backs the detail page for one group client inside a visit. Shell query properties supply VisitId
 * and Id. Setting Id runs Initialize, which returns at once unless VisitId is already set.
 * Initialize takes the visit from the current visit or the database, finds the group client by Id,
 * and raises InitializationCompleted if it is found. Task edits reach TaskCodesChanged, which
 * writes the group client back unless loading is in progress, and RescheduleCommand sends the
 * message that opens the reschedule popup.
 */
using System.Windows.Input;
using IxnoTo.EltaNix.Common;
using IxnoTo.EltaNix.Common.Extensions;
using IxnoTo.EltaNix.Common.Messages;
using IxnoTo.EltaNix.Common.Utilities;
using IxnoTo.EltaNix.Models.Clients;
using IxnoTo.EltaNix.Models.Visits;
using CommunityToolkit.Mvvm.Messaging;

namespace IxnoTo.EltaNix.ViewModels.Visits
{
    [QueryProperty("VisitId", "VisitId"), QueryProperty("Id", "Id")]
    public class VisitGroupClientViewModel : BaseViewModel, IVisitDetailViewModel
    {
        private Visit _Visit;
        private VisitGroupClient _VisitGroupClient;

        private string _Id;
        private Guid? _VisitId;
        /// <summary>
        /// True only while Initialize runs, so TaskCodesChanged skips database writes caused by the
        /// load itself.
        /// </summary>
        private bool _Initializing;
        public event EventHandler InitializationCompleted;



        public Visit Visit => _Visit;

        public string Id
        {
            get => _Id;
            set
            {
                _Id = value;
                // Every assignment reloads the visit and the group client.
                Initialize();
            }
        }

        public string VisitId
        {
            get => _VisitId?.ToString();
            // Null or empty text clears the id. Any other text goes to the Guid constructor, which
            // throws if it is not a valid Guid.
            set => _VisitId = value.NotNullOrEmpty() ? new Guid(value) : null;
        }

        /// <summary>
        /// Parsed on every read, so it throws if Id is null or not a Guid.
        /// </summary>
        public Guid VisitGroupClientID => new Guid(_Id);

        public string PageTitle
        {
            get
            {
                // Uses the group client's formatted start time, falling back to the visit's
                // SimpleStartTime when that is null. The generic title is shown until both objects
                // are loaded.
                if (_Visit != null && _VisitGroupClient != null)
                    return $"{_VisitGroupClient.LastName}, {_VisitGroupClient.FirstName} - {_VisitGroupClient.FormattedScheduledStartTime ?? _Visit.SimpleStartTime}";
                else
                    return "Visit Details";
            }
        }

        public ICarePlan AdmissionCarePlan => _VisitGroupClient?.AdmissionCarePlan;

        public bool HasCareSummary => !string.IsNullOrEmpty(AdmissionCarePlan?.CareSummary);

        /// <summary>
        /// Unlike AdmissionCarePlan, this is not null-guarded.
        /// </summary>
        public List<VisitTask> TaskCodes => _VisitGroupClient.TaskCodes;

        public bool AllowTaskSelection
        {
            get
            {
                var selection = false;
                if (_Visit != null)
                {
                    // EndVisitBeforeDocumentation is always false, so tasks can be selected only
                    // in the Started state. Ending and every other state give false.
                    switch (_Visit.EVVState)
                    {
                        case Visit.EVVStates.Started:
                            if (this.EndVisitBeforeDocumentation) break;
                            selection = true;
                            break;
                        case Visit.EVVStates.Ending:
                            if (this.EndVisitBeforeDocumentation)
                                selection = true;
                            break;
                    }
                }
                return selection;
            }
        }

        public bool EndVisitBeforeDocumentation => false;

        public VisitGroupClientViewModel() { }

        private void Initialize()
        {
            if (_VisitId == null) return;

            _Initializing = true;

            // Reuses the in-memory current visit when its Id matches and otherwise loads the visit
            // by transaction id. The next line dereferences the result.
            _Visit = VisitService?.CurrentVisit?.Id == _VisitId ? VisitService.CurrentVisit : VisitFactory.GetVisitForTransactionID(this.Database, _VisitId.Value);

            _VisitGroupClient = _Visit.GroupClients?.FirstOrDefault(gc => gc.Id == VisitGroupClientID);

            var carePlan = _VisitGroupClient?.AdmissionCarePlan;

            // Subscribers hear about completion only when the group client was found.
            if (_VisitGroupClient != null) InitializationCompleted?.Invoke(this, EventArgs.Empty);

            _Initializing = false;
            // Raised after loading because these properties read the newly loaded objects.
            OnPropertyChanged(nameof(HasCareSummary));
            OnPropertyChanged(nameof(AdmissionCarePlan));
            OnPropertyChanged(nameof(CanReschedule));
        }

        public void TaskCodesChanged()
        {
            try
            {
                // Errors from the write are tracked but not rethrown, and the refresh below still
                // runs.
                if (!_Initializing)
                {
                    VisitGroupClientFactory.Update(this.Database, _VisitGroupClient, true);
                }
            }
            catch (Exception e)
            {
                ExceptionHandler.TrackError(e);
            }
            // A null property name makes every binding re-read its value.
            OnPropertyChanged(null);
        }

        public void ContentChanged()
        {
            OnPropertyChanged(null);
        }

        public void Save()
        {
            if (_VisitGroupClient != null) VisitGroupClientFactory.Update(this.Database, _VisitGroupClient, true);
        }

        /// <summary>
        /// clearCurrent is not used. Only the group client is saved.
        /// </summary>
        public void SaveCurrentVisit(bool clearCurrent) { Save(); }

        /// <summary>
        /// The lifted comparison is false when the visit is null or its ScheduleItemUID is zero or
        /// negative.
        /// </summary>
        public bool CanReschedule => _Visit?.ScheduleItemUID > 0;

        public ICommand RescheduleCommand => new RelayCommand(() =>
        {
            WeakReferenceMessenger.Default.Send(new GroupClientRescheduleMessage() { Visit = _Visit, VisitGroupClient = _VisitGroupClient });
        });

        public ICommand SaveCommand => new RelayCommand(() =>
        {
            // Saves only while tasks can be edited, but always navigates back.
            if (AllowTaskSelection)
                Save();

            RoutingService.GoBack();
        });
    }
}
