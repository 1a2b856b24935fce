/*
 * Loads the shifts the signed-in user may pick up from the server and groups the returned client
 * scheduling preferences by client. Each group is attached to that client's shifts, and the list
 * is exposed with empty and non-empty flags for binding. Initialize must run to fill the list;
 * until then the collection is empty and ZeroRecordsText shows the loading text. Assigning goes
 * through AssignScheduleCommand: AssignVisit sets IsBusy and queues ExecuteAssign on the main
 * thread. ExecuteAssign finds the shift by Id, asks the server to assign it, shows the outcome,
 * starts a schedule sync on success and reloads the list.
 */
using IxnoTo.EltaNix.Common;
using IxnoTo.EltaNix.Common.Utilities;
using IxnoTo.EltaNix.Models.Scheduling;
using IxnoTo.EltaNix.Services;
using Plugin.Fingerprint;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;

namespace IxnoTo.EltaNix.ViewModels.Schedules
{
    public class AvailableShiftsViewModel : BaseViewModel
    {
        /// <summary>
        /// Starts empty in the constructor so the count properties can be read before loading. It
        /// is replaced with a new collection on each load by a signed-in user.
        /// </summary>
        private ObservableCollection<ScheduleItem> _ScheduleItems;
        private AvailalbeShiftsModel _Model = new AvailalbeShiftsModel();

        /// <summary>
        /// Switched to the no-shifts text by the first load that finishes without an exception,
        /// whether or not shifts were found.
        /// </summary>
        public string ZeroRecordsText { get; set; } = "Loading...";

        public ICommand AssignScheduleCommand { get; set; }

        public AvailableShiftsViewModel() : base()
        {
            // The command parameter is the Id of the shift to assign.
            AssignScheduleCommand = new RelayCommand<Guid>(AssignVisit);
            _ScheduleItems = new ObservableCollection<ScheduleItem>();
        }

        public bool NotHasAvailableVisits
        {
            get
            {
                return _ScheduleItems.Count == 0;
            }
        }

        public bool HasAvailableVisits
        {
            get
            {
                return _ScheduleItems.Count > 0;
            }
        }

        public ObservableCollection<ScheduleItem> ScheduleItems 
        { 
            get
            {
                return _ScheduleItems;
            }
        }

        public async Task<bool> Initialize()
        {
            return await LoadData();
        }
        /// <summary>
        /// Returns true when the load completes, including when no user is signed in, in which case
        /// the list is left unchanged. Any exception is tracked, the text keeps its previous value,
        /// and false is returned.
        /// </summary>
        private async Task<bool> LoadData()
        {
            try
            {
                if (AuthenticationService.CurrentUser != null)
                {
                    var scheduleItems = new ObservableCollection<ScheduleItem>();
                    // get the values from the service
                    Dictionary<int, List<ClientSchedulingPreference>> sps = new Dictionary<int, List<ClientSchedulingPreference>>();
                    List<ClientSchedulingPreference> preferences = null;
                    var retvalues = await ServerSyncService.SearchAvailableShifts(AuthenticationService.CurrentUser.SyncID, Database, HttpClient);
                    // A null response or null list makes the comparison false, so nothing is
                    // grouped.
                    if (retvalues?.SchedulingPreferences?.Count > 0)
                    {
                        foreach (var item in retvalues.SchedulingPreferences)
                        {
                            // Grouping example: preferences for clients 5, 5 and 7 give {5:
                            // [first, second], 7: [third]}.
                            if (sps.TryGetValue(item.ClientUID, out preferences))
                            {
                                preferences.Add(item);
                            }
                            else
                            {
                                preferences = new List<ClientSchedulingPreference>();
                                preferences.Add(item);
                                sps.Add(item.ClientUID, preferences);
                            }
                        }
                    }
                    if (retvalues?.ScheduleItems?.Count > 0)
                    {
                        foreach (var item in retvalues.ScheduleItems)
                        {
                            scheduleItems.Add(item);
                            // Shifts whose client has no preferences keep whatever
                            // SchedulingPreferences value they arrived with.
                            if (sps.TryGetValue(item.ClientUID, out preferences))
                            {
                                item.SchedulingPreferences = preferences;
                            }
                        }
                    }
                    _ScheduleItems = scheduleItems;
                }

                ZeroRecordsText = "There are no available shifts to select";
                OnPropertyChanged();

                return true;
            }
            catch (Exception ex)
            {
                ExceptionHandler.TrackError(ex);
            }
            return false;
        }

        private void NotifyPropertyChanged()
        {
            OnPropertyChanged();
        }

        /// <summary>
        /// BeginInvokeOnMainThread only queues the work, so this returns before the assignment
        /// finishes. IsBusy is cleared by ExecuteAssign when it completes, or by the catch if it
        /// throws.
        /// </summary>
        public async void AssignVisit(Guid id)
        {
            IsBusy = true;
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    await ExecuteAssign(id);
                }
                catch (Exception ex)
                {
                    ExceptionHandler.TrackError(ex);
                    IsBusy = false;
                }
            });
        }
        /// <summary>
        /// Linear search by Id. An unknown Id or a null list skips the server call and only clears
        /// IsBusy. The matched shift must have a StartDate, since .Value is read.
        /// </summary>
        private async Task<bool> ExecuteAssign(Guid id)
        {
            if (_ScheduleItems != null)
            {
                ScheduleItem assigned = null;
                foreach (var sitem in _ScheduleItems)
                {
                    if (sitem.Id == id)
                    {
                        assigned = sitem;
                        break;
                    }
                }
                if (assigned != null)
                {
                    var retval = await ServerSyncService.AssignVisit(AuthenticationService.CurrentUser.SyncID, id, assigned.AdmissionUID, assigned.StartDate.Value, assigned.AdmissionCarePlanUID, assigned.ScheduleItemUID, Database, HttpClient);
                    if (retval.IsSuccess)
                    {
                        await AlertService.ShowMessageBox("This visit has been assigned to you.", "Assign Visit");
                        // The sync is started without being awaited here, so the message and
                        // reload do not wait for it.
                        ServerSyncService.ScheduleSync(AuthenticationService.CurrentUser.UserUID, AuthenticationService.CurrentUser.SyncID, null, HttpClient, Database, AnalyticsService);
                    }
                    else
                    {
                        await AlertService.ShowMessageBox("This visit could not be assigned at this time.", "Assign Visit");
                    }
                    // Reloads whether or not the assignment succeeded, so the list matches what
                    // the server now returns.
                    await LoadData();
                }
            }
            IsBusy = false;
            return true;

        }
    }
}
