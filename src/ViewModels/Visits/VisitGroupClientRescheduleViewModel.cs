/*
 * Drives a popup that moves one group client of a visit onto a different schedule item. A
 * GroupClientRescheduleMessage opens it and stores the visit and group client, then LoadOptions
 * fetches candidate schedule items from the server and wraps each in a ScheduleItemOptionAdapter.
 * Choosing an option sets Selected on exactly that adapter and clears it on the others. Save posts
 * the reschedule; on success it deletes the local group client record, navigates back, shows a
 * confirmation, and Close resets the popup.
 */
using System.Windows.Input;
using IxnoTo.EltaNix.Common;
using IxnoTo.EltaNix.Common.Messages;
using IxnoTo.EltaNix.Common.Utilities;
using IxnoTo.EltaNix.Models.Visits;
using IxnoTo.EltaNix.Services;
using CommunityToolkit.Mvvm.Messaging;

namespace IxnoTo.EltaNix.ViewModels.Visits
{
    public class VisitGroupClientRescheduleViewModel : BaseViewModel
    {
        /// <summary>
        /// These are set only by the message handler, and LoadOptions and Save dereference them, so
        /// both must run after a message has arrived.
        /// </summary>
        private Visit _Visit;
        private VisitGroupClient _VisitGroupClient;

        private bool _IsOpen;
        private bool _IsBusy;
        private List<ScheduleItemOptionAdapter> _RescheduleOptions;
        private ScheduleItemOptionAdapter _SelectedOption;

        public bool IsOpen
        {
            get => _IsOpen;
            set
            {
                // The guard stops repeated assignments from raising notifications. Opening or
                // closing also re-announces the busy, save and network flags so the bindings
                // recompute them when the popup appears.
                if (_IsOpen != value)
                {
                    _IsOpen = value;
                    OnPropertyChanged("IsOpen");
                    OnPropertyChanged("IsBusy");
                    OnPropertyChanged("CanSave");
                    OnPropertyChanged("NotCanSave");
                    OnPropertyChanged("HasNetworkConnection");
                    OnPropertyChanged("NoNetworkConnection");
                }
            }
        }

        public bool IsBusy
        {
            get => _IsBusy;
            set
            {
                // CanSave reads IsBusy, so both derived flags are raised after every change.
                SetProperty(ref _IsBusy, value);
                OnPropertyChanged(nameof(CanSave));
                OnPropertyChanged(nameof(NotCanSave));
            }
        }

        public List<ScheduleItemOptionAdapter> RescheduleOptions
        {
            get => _RescheduleOptions;
            set
            {
                _RescheduleOptions = value;
                OnPropertyChanged("RescheduleOptions");
            }
        }

        public ScheduleItemOptionAdapter SelectedOption
        {
            get => _SelectedOption;
            set
            {
                SetProperty(ref _SelectedOption, value);
                OnPropertyChanged(nameof(CanSave));
                OnPropertyChanged(nameof(NotCanSave));
                // Marks only the adapter equal to the new selection, and setting null clears every
                // highlight. Example: choosing the second of three options leaves Selected as
                // false, true, false.
                RescheduleOptions?.ForEach(o =>
                {
                    o.Selected = o == _SelectedOption;
                });
                // Raised again because the adapters changed in place while the list reference
                // stayed the same.
                OnPropertyChanged("RescheduleOptions");
            }
        }

        /// <summary>
        /// Checked on every read rather than cached, so its value is only as fresh as the last
        /// notification.
        /// </summary>
        public bool HasNetworkConnection => NetworkHelper.HasNetworkAccess();
        public bool NoNetworkConnection => !HasNetworkConnection;

        /// <summary>
        /// Save is enabled only when an option is chosen and no save is running.
        /// </summary>
        public bool CanSave => SelectedOption != null && !IsBusy;
        public bool NotCanSave => !CanSave;


        public VisitGroupClientRescheduleViewModel()
        {
            // Opens the popup before loading, so it is visible while the request runs. The visit
            // and client from the message replace any earlier ones.
            WeakReferenceMessenger.Default.Register<GroupClientRescheduleMessage>(this, async (r, m) =>
            {
                this.IsOpen = true;
                _Visit = m.Visit;
                _VisitGroupClient = m.VisitGroupClient;
                await LoadOptions();
            });
        }

        private async Task LoadOptions()
        {
            // Clears the previous list first so stale options never show. With no network the list
            // stays null.
            RescheduleOptions = null;

            if (!HasNetworkConnection) return;

            var siList = await ServerSyncService.GetGroupClientRescheduleOptions(_Visit.ScheduleItemUID, this.HttpClient);

            // A null server result leaves RescheduleOptions null.
            this.RescheduleOptions = siList?.Select(si => new ScheduleItemOptionAdapter(si)).ToList();
        }

        public ICommand SaveCommand => new Command(async () => await Save());

        private async Task Save()
        {
            // Setting IsBusy disables the save button through CanSave until the request finishes.
            IsBusy = true;

            // The request sends the admission, the visit's current schedule item and the chosen
            // one. On failure only IsBusy is reset, so the popup stays open with its selection for
            // another try.
            if(!await ServerSyncService.RescheduleGroupClient(this.HttpClient, new Models.Scheduling.GroupClientRescheduleModel()
            {
                AdmissionUID = _VisitGroupClient.AdmissionUID,
                OriginalScheduleItemUID = _Visit.ScheduleItemUID,
                NewScheduleItemUID = SelectedOption.ScheduleItemUID
            }))
            {
                IsBusy = false;
                return;
            }
            
            // The local record is removed only after the server has accepted the move.
            VisitGroupClientFactory.Delete(this.Database, _VisitGroupClient);
            await RoutingService.GoBack(false);
            await AlertService.ShowMessageBox("The client has been rescheduled", "Success");

            Close(); 
        }

        public ICommand CancelCommand => new Command(Close);
        /// <summary>
        /// SelectedOption is cleared while the old list still exists, so its setter resets every
        /// adapter's highlight before the list is dropped.
        /// </summary>
        private void Close()
        {
            this.IsOpen = false;
            SelectedOption = null;
            RescheduleOptions = null;
            IsBusy = false;
        }
    }

    /// <summary>
    /// Wraps one schedule item as a row in the options list, exposing its id, worker, formatted
    /// start and a selection highlight.
    /// </summary>
    public class ScheduleItemOptionAdapter : BaseViewModel
    {
        private Models.Scheduling.ScheduleItem _SI;
        private bool _Selected;

        public ScheduleItemOptionAdapter(Models.Scheduling.ScheduleItem si)
        {
            _SI = si;
        }

        public long ScheduleItemUID => _SI.ScheduleItemUID;

        public string WorkerName => _SI.WorkerName;

        /// <summary>
        /// Switches on a nullable bool that is null when StartDate has no value. Example: in a US
        /// culture, today at 14:05 gives "Today 2:05 PM" and a Tuesday, March 5 at 9:30 gives "Tue
        /// 3/5 9:30 AM".
        /// </summary>
        public string FormattedStartDate => _SI.StartDate?.Date.Equals(DateTime.Today) switch
        {
            true => $"Today {_SI.StartDate?.ToString("h:mm tt")}",
            false => _SI.StartDate?.ToString("ddd M/d h:mm tt"),
            null => ""
        };

        public bool Selected
        {
            get => _Selected;
            set
            {
                // The text and colour are both derived from Selected, so they are raised with it.
                SetProperty(ref _Selected, value);
                OnPropertyChanged(nameof(SelectedText));
                OnPropertyChanged(nameof(BackgroundColor));
            }
        }

        /// <summary>
        /// Unselected rows get a null colour.
        /// </summary>
        public Microsoft.Maui.Graphics.Color BackgroundColor => Selected ? Microsoft.Maui.Graphics.Colors.LightGray : null;

        public string SelectedText => Selected.ToString();
    }
}
