/*
 * Loads the signed-in worker's assigned clients, works out which admissions and care plans the
 * worker may use for each, and keeps each client's distance from the device up to date so a visit
 * can be started from the list. Init fills Clients through LookupCarePlans and arms a
 * System.Threading.Timer; each tick runs CalculateGeofenceBackground, which passes the device
 * location to CompleteGeofenceUpdate to set IsInRange and DistanceToRange. Tapping a client runs
 * SelectClient(Guid), which checks the geofence, stops the timer and, after a one-second
 * dispatcher delay, runs SelectClient(Client). That method shows an error, runs CheckOverAuth for
 * a single care plan, or navigates to a care plan page. When CheckOverAuthCallback receives true,
 * it goes on to SelectClientValidateLocation and CreateVisit. The static IsRunning flag is the
 * shared busy state: it blocks new selections and is changed on the main thread through
 * SetStatusOnMainThread.
 */
using IxnoTo.EltaNix.Common;
using IxnoTo.EltaNix.Common.Utilities;
using IxnoTo.EltaNix.Models;
using IxnoTo.EltaNix.Models.Account;
using IxnoTo.EltaNix.Models.Clients;
using IxnoTo.EltaNix.Models.Visits;
using IxnoTo.EltaNix.Models.Workers;
using IxnoTo.EltaNix.Services;
using IxnoTo.EltaNix.Services.Location;
using IxnoTo.EltaNix.Services.Routing;
using Splat;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace IxnoTo.EltaNix.ViewModels.Visits
{
    class VisitSelectClientViewModel : VisitSelectionBaseViewModel
    {
        #region "Constants"

        /// <summary>
        /// Texts assigned to ProcessingStatus for each busy phase: checking the location, starting
        /// a visit, and general loading.
        /// </summary>
        public const string PROCESSING_CHECKING_LOCATION = "Checking Location...";
        public const string PROCESSING_STARTING_VISIT = "Starting Visit...";
        public const string PROCESSING_PROCESSING = "Loading...";
        #endregion

        #region "Fields"

        /// <summary>
        /// Timer period in milliseconds (10 seconds). It is also the delay used to re-arm the timer
        /// after each finished lookup.
        /// </summary>
        private int REFRESH_TIME = 10000;
        private ObservableCollection<Client> _Clients = new ObservableCollection<Client>();
        private ILocationService _LocationService;
        private IRoutingService _RouterService;
        /// <summary>
        /// Static, so every instance of this view model reads and writes the same busy flag, and a
        /// new instance starts with whatever state the last one left.
        /// </summary>
        private static bool _IsRunning;
        /// <summary>
        /// Starts true, so any tick that fires before StartGeofenceTimer only disarms the timer
        /// again.
        /// </summary>
        private bool _StopTimer = true;
        private MobileSupport _Enterprise;
        /// <summary>
        /// Token passed to every location-service call. Init replaces the source, and
        /// SelectClient(Client) cancels it so lookups still running from the list screen end once a
        /// client is chosen.
        /// </summary>
        private System.Threading.CancellationTokenSource _CancellationToken = new System.Threading.CancellationTokenSource();
        /// <summary>
        /// Created disarmed in the constructor; StartGeofenceTimer arms it and StopTimer disarms
        /// it.
        /// </summary>
        private Timer _GPSRefreshTimer;
        /// <summary>
        /// Set while a background lookup is in flight, so a tick that arrives before the previous
        /// lookup finishes is skipped instead of starting a second one.
        /// </summary>
        private bool _LookingUpGPS = false;
        /// <summary>
        /// Client that OpenAuth and SelectClient(Client) work on; CheckOverAuthCallback reads it to
        /// create the visit.
        /// </summary>
        private Client _SelectedClient = new Client();
        private string _ProcessingStatus = PROCESSING_CHECKING_LOCATION;
        #endregion

        #region "Constructor"

        public VisitSelectClientViewModel()
        {
            // A due time of Timeout.Infinite means the callback never fires until Change is called
            // with a finite due time.
            _GPSRefreshTimer = new Timer(GPSTimer_Tick, null, Timeout.Infinite, REFRESH_TIME);
            // The commands call the Task-returning methods and discard the task, so the result and
            // any exception go unobserved by the command.
            SelectClientCommand = new RelayCommand<Guid>(id => SelectClient(id));
            OpenAuthCommand = new RelayCommand<Guid>(id => OpenAuth(id));
            CloseAuthCommand = new RelayCommand(() => CloseAuth());
            _LocationService = Locator.Current.GetService<ILocationService>();
            _RouterService = Locator.Current.GetService<IRoutingService>();
            // Starts busy, so SelectClient(Guid) ignores taps while the list loads. The first
            // geofence tick after Init clears this flag, as does Init's catch block.
            IsRunning = true;
            ProcessingStatus = PROCESSING_PROCESSING;
        }
        #endregion

        #region "Methods - Commands"

        /// <summary>
        /// Creates a fresh cancellation source on each call, so a source cancelled by an earlier
        /// selection does not cancel the location checks made by this load.
        /// </summary>
        public async Task Init()
        {
            _CancellationToken = new System.Threading.CancellationTokenSource();
            // Marks the screen busy. On success this is cleared by the continuation of the first
            // timer tick, about 2 seconds after StartGeofenceTimer.
            SetStatusOnMainThread(true, null);

            int enterpriseID = AuthenticationService.CurrentUser.EnterpriseUID;
            _Enterprise = MobileSupportFactory.GetForEnterprise(Database, enterpriseID);
            try
            {
                // A disabled location service only produces a prompt; loading continues either
                // way. Choosing "Open Settings" (retval true) opens the device settings on the
                // main thread.
                if (!await LocationService.IsLocationEnabled(_CancellationToken.Token))
                {
                    ShowMessage("Make sure location services is enabled before starting or ending visits otherwise your location cannot be verified.", "Location Services", "Open Settings", "Cancel", async (retval) =>
                    {
                        if (retval)
                        {
                            MainThread.BeginInvokeOnMainThread(async () =>
                            {
                                Locator.Current.GetService<ILocationService>().OpenSettings();
                            });
                        }
                    });
                }

                // Get Workers assigned clients
                List<Client> clients = new List<Client>();
                // The case-assignment query runs on a thread-pool thread and is sorted by last and
                // first name, then sorted again by FullName. OrderBy is stable, so clients with
                // equal FullName keep their last/first name order.
                foreach (Client c in (await Task.Run(() => ClientFactory.GetCaseAssignments(Database,
                                                                AuthenticationService.CurrentUser.WorkerUID,
                                                                AuthenticationService.CurrentUser.EnterpriseUID).OrderBy(x => x.LastName).ThenBy(x => x.FirstName))).OrderBy(x => x.FullName))
                {
                    clients.Add(c);
                }
                List<Client> updatedClients = await LookupCarePlans(clients, false);
                // Replaces the collection instance instead of changing its contents, so bindings
                // only see the new list through the OnPropertyChanged(null) at the end of Init.
                _Clients = new ObservableCollection<Client>(updatedClients);
                StartGeofenceTimer();
            }
            catch (Exception ex)
            {
                // On failure the busy flag is cleared and the timer is never armed, so no
                // distances are computed for this load.
                SetStatusOnMainThread(false, null);
                ExceptionHandler.TrackError(ex);
            }
            // Call OnPropertyChanged something null to refresh all
            OnPropertyChanged(null);

        }
        #endregion

        #region "Methods - Timer"

        /// <summary>
        /// Timer callback on a thread-pool thread. It either disarms the timer, when StopTimer has
        /// been called, or starts one background geofence lookup and re-arms the timer once that
        /// lookup completes.
        /// </summary>
        private void GPSTimer_Tick(object sender)
        {
            if (_StopTimer)
            {
                // A due time of Timeout.Infinite disarms the timer until StartGeofenceTimer arms
                // it again.
                _GPSRefreshTimer.Change(Timeout.Infinite, REFRESH_TIME);
                return;
            }

            if (!_LookingUpGPS)
            {
                _LookingUpGPS = true;
                // ContinueWith runs whether the lookup succeeded or faulted. It clears the busy
                // flag, re-arms the timer unless StopTimer ran in the meantime, and then allows
                // the next tick to start a lookup.
                CalculateGeofenceBackground(false).ContinueWith(x =>
                {
                    SetStatusOnMainThread(false, null);
                    if (!_StopTimer)
                    {
                        // Resetting the due time means the next lookup starts a full 10 seconds
                        // after this one finished, not 10 seconds after it started.
                        _GPSRefreshTimer.Change(REFRESH_TIME, REFRESH_TIME);
                    }
                    _LookingUpGPS = false;
                });
            }
        }        

        #endregion

        #region "Methods - Properties"

        /// <summary>
        /// The change is raised only when the value actually changes. The backing field is static,
        /// so the notification goes only to this instance's listeners even though all instances
        /// share the value.
        /// </summary>
        public bool IsRunning
        {
            get
            {
                return _IsRunning;
            }
            set
            {
                if (_IsRunning != value)
                {
                    _IsRunning = value;
                    OnPropertyChanged(nameof(IsRunning));
                }
            }
        }

        /// <summary>
        /// Has no notification of its own; it is refreshed by the OnPropertyChanged(null) calls,
        /// such as the one in SetRunning.
        /// </summary>
        public bool IsIdle
        {
            get
            {
                return !IsRunning;
            }
        }
        /// <summary>
        /// A plain auto-property; OpenAuth and CloseAuth raise its change notification by hand.
        /// </summary>
        public bool ShowAuthPopup { get; set; } = false;

        public ICommand SelectClientCommand { get; private set; }

        public ICommand OpenAuthCommand { get; private set; }

        public ICommand CloseAuthCommand { get; private set; }

        public Client SelectedClient
        {
            get { return _SelectedClient; }
        }

        public MobileSupport Enterprise
        {
            get { return _Enterprise; }
        }

        public ObservableCollection<Client> Clients
        {
            get { return _Clients; }
            // Assigning a new list here raises no notification; callers rely on a later
            // OnPropertyChanged(null).
            set { _Clients = value; }
        }

        public string ProcessingStatus
        {
            get
            {
                return _ProcessingStatus;
            }
            set
            {
                // Null or blank text is ignored, so SetStatusOnMainThread(x, null) keeps the last
                // status text on screen.
                if (!string.IsNullOrWhiteSpace(value) && value != _ProcessingStatus)
                {
                    _ProcessingStatus = value;
                    OnPropertyChanged(nameof(ProcessingStatus));
                }

            }
        }
        #endregion

        #region "Methods - Timer Trigger"

        internal void StopTimer() {
            // -1 is Timeout.Infinite. A tick that is already running sees _StopTimer in its
            // continuation and does not re-arm the timer.
            _GPSRefreshTimer.Change(-1, REFRESH_TIME);
            _StopTimer = true;
        }

        /// <summary>
        /// The first tick comes 2 seconds after arming, and later ticks follow every REFRESH_TIME.
        /// Errors from Change are logged and swallowed.
        /// </summary>
        internal void  StartGeofenceTimer()
        {
            try
            {
                _StopTimer = false;
                _GPSRefreshTimer.Change(2000, REFRESH_TIME);
            }
            catch (Exception ex)
            {
                ExceptionHandler.TrackError(ex);
            }
        }
        #endregion

        #region "Methods - Authorization"

        public AuthorizationCheckStatus CurrentAuthorizationSummary { get; set; } = new AuthorizationCheckStatus();
        public ObservableCollection<AuthorizationUtilizationSummary> Summaries { get; set; } = new ObservableCollection<AuthorizationUtilizationSummary>();

        /// <summary>
        /// Finds the client by id and scans every authorization status that LookupCarePlans stored,
        /// looking for one whose care plan AdmissionID matches one of the client's admissions.
        /// Summaries collects items from every match, while CurrentAuthorizationSummary ends up as
        /// the last match. The break only leaves the admissions loop, so later statuses are still
        /// checked.
        /// </summary>
        internal async Task<bool> OpenAuth(Guid id)
        {
            Summaries.Clear();
            var summaryList = new ObservableCollection<AuthorizationUtilizationSummary>();
                        
            // With no stored statuses, or no client with this id, only Summaries is cleared, and
            // the popup keeps its previous visibility.
            if (_AuthorizationStatuses?.Count > 0)
            {
                var clients = this.Clients.Where(x => x.Id == id);
                if (clients.Any())
                {
                    var client = clients.First();                              
                    _SelectedClient = client;
                    OnPropertyChanged("SelectedClient");
                    foreach (AuthorizationCheckStatus auth in _AuthorizationStatuses)
                    {
                        foreach (Admission admission in client.AdmissionList)
                        {
                            if (auth.CarePlan.AdmissionID == admission.Id)
                            {
                                // The popup opens only when at least one status matches; otherwise
                                // ShowAuthPopup keeps whatever value it had before.
                                ShowAuthPopup = true;
                                CurrentAuthorizationSummary = auth;
                                foreach (var item in auth.Summaries)
                                {
                                    summaryList.Add(item);
                                }                               
                                break;
                            }
                        }
                    }
                    // A new collection instance replaces the old one, so the explicit notification
                    // below is what rebinds the list.
                    Summaries = summaryList;
                    OnPropertyChanged(nameof(ShowAuthPopup));
                    OnPropertyChanged(nameof(CurrentAuthorizationSummary));
                    OnPropertyChanged(nameof(Summaries));
                }
            }
            return true;

        }

        internal async Task<bool> CloseAuth()
        {
            // Only hides the popup; SelectedClient, CurrentAuthorizationSummary and Summaries keep
            // their values until the next OpenAuth call.
            ShowAuthPopup = false;
            OnPropertyChanged("ShowAuthPopup");            
            return true;
        }
        #endregion


        #region "Methods - Core"
        internal async Task<bool> SelectClient(Guid id)
        {

            bool retval = false;
            // Taps are ignored while busy, which covers the initial load and a visit start already
            // in progress, so one tap cannot start two selections.
            if (!IsRunning)
            {
                foreach (Client client in this.Clients)
                {
                    if (client.Id == id)
                    {
                        // Enterprise is only set once Init has run. IsInRange comes from the most
                        // recent CompleteGeofenceUpdate, unless the enterprise allows clocking in
                        // outside the fence.
                        if (Enterprise.AllowClockInOutsideFence || client.IsInRange)
                        {
                            // The timer is stopped before marking the screen busy, because a
                            // tick's continuation would otherwise clear the busy state while the
                            // visit is starting.
                            StopTimer();
                            SetStatusOnMainThread(true, PROCESSING_STARTING_VISIT);
                            // The dispatcher runs the callback once, after 1 second, because it
                            // returns false. The task from SelectClient(Client) is continued with
                            // an empty action, so its result is dropped.
                            Dispatcher.GetForCurrentThread().StartTimer(TimeSpan.FromSeconds(1), () => { SelectClient(client).ContinueWith(x => { }); return false; });
                        }
                        else
                        {
                            await Locator.Current.GetService<IAlertService>().ShowMessageBox("You must be inside the geofence to start this visit", "Start Visit");
                        }
                        break;
                    }
                }
            }
            // retval is never changed, so this method always returns false.
            return retval;
        }

        internal static bool IsScheduleNotRequired(ICarePlan cp)
        {
            // A null plan counts as requiring a schedule, so it is excluded.
            return cp != null && !cp.RequireSchedule;
        }

        /// <summary>
        /// Attaches authorized admissions to each client, gathers the usable care plans, computes
        /// authorization utilization for them, and copies the hours onto each client. It returns
        /// the same client instances, filtered to those that gained at least one admission.
        /// </summary>
        internal async Task<List<Client>> LookupCarePlans(List<Client> clients, bool calculateGeofence)
        {
            try
            {
                List<ICarePlan> carePlans = new List<ICarePlan>();
                List<ICarePlan> defaultPlans = new List<ICarePlan>();
                CurrentUser user = AuthenticationService.CurrentUser;
                // Case assignments are loaded on a background thread; employment and admissions
                // are loaded on the calling thread.
                List<CaseAssignment> caseAssignments = await Task.Run(() => CaseAssignmentFactory.GetForWorker(Database,
                    AuthenticationService.CurrentUser.WorkerUID, AuthenticationService.CurrentUser.EnterpriseUID));
                List<Employment> employmentList = EmploymentFactory.GetForWorker(Database,
                                                                                AuthenticationService.CurrentUser.WorkerUID, DateTime.Now,
                                                                                AuthenticationService.CurrentUser.EnterpriseUID);
                // One query covers every client's sync id. Admissions are kept only when the
                // worker's employment and case assignments authorize them.
                List<Admission> admissions = AdmissionFactory.GetForClientSyncIDList(Database,
                                                clients.Select(c => c.SyncID).ToList()
                                                ).FindAll(a => { return a.IsUserAuthorized(employmentList, caseAssignments); });
                foreach (Admission admission in admissions)
                {
                    // If no client has this ClientSyncID, the admission's plans are still
                    // collected but the admission is attached to no one.
                    Client client = clients.Find(x => x.SyncID == admission.ClientSyncID);
                    bool addedCarePlanAdmission = false;
                    // Check care plans only if there are care plans
                    if (admission.CarePlansDB != null)
                    {
                        // Only plans the user is authorized for, and that do not require a
                        // schedule, are counted.
                        foreach (AdmissionCarePlan cp in admission.CarePlansDB.Where(x => x.IsUserAuthorized(user) && IsScheduleNotRequired(x)))
                        {
                            carePlans.Add(cp);
                            if (client != null)
                            {
                                // The duplicate check is by AdmissionUID, so an admission with
                                // three qualifying plans is added to the client once.
                                if (!client.AdmissionList.Where(x => x.AdmissionUID == cp.AdmissionUID).Any())
                                {
                                    // We only want to add it if its not already set                                    
                                    client.AdmissionList.Add(admission);
                                    addedCarePlanAdmission = true;
                                }
                            }
                        }
                    }

                    // Check for default care plans
                    foreach (DefaultClientCarePlan defaultCarePlan in admission.DefaultCarePlans)
                    {
                        // Only the first plan returned for the UID is used. It is loaded even when
                        // it ends up not being added.
                        CarePlan defaultClientCarePlan = CarePlanFactory.GetForCarePlanUID(Database, user.EnterpriseUID, defaultCarePlan.CarePlanUID).FirstOrDefault();
                        // The admission is attached through a default plan only if a regular care
                        // plan did not already attach it during this pass.
                        if (!addedCarePlanAdmission)
                        {
                            if (client != null)
                            {
                                if (!client.AdmissionList.Where(x => x.AdmissionUID == defaultCarePlan.AdmissionUID).Any())
                                {
                                    // We only want to add it if its not already set       
                                    client.AdmissionList.Add(admission);
                                    addedCarePlanAdmission = true;
                                }
                            }
                        }
                        // Now add the care plans
                        if (defaultClientCarePlan != null && !carePlans.Where(x => x.CarePlanUID == defaultCarePlan.CarePlanUID).Any())
                        {
                            // The default plan is added only when no regular care plan with the
                            // same CarePlanUID was collected.
                            defaultPlans.Add(defaultClientCarePlan);
                            // Stamps the admission onto the loaded plan so the join below, which
                            // matches on CarePlan.AdmissionUID, can find its admission.
                            defaultClientCarePlan.AdmissionUID = defaultCarePlan.AdmissionUID;
                        }

                    }
                }

                // Computed on a background thread over regular and default plans together. The
                // result is kept for OpenAuth.
                _AuthorizationStatuses = await Task.Run(() => AuthorizationUtilizationHelper.CalculateAuthorizationUtialization(Database, Enterprise, AuthenticationService.CurrentUser, carePlans.Concat(defaultPlans).ToArray()));
                // Inner joins: a status is linked to its admission by AdmissionUID, then to the
                // client by ClientUID. Statuses with no matching admission or client are dropped.
                // When several statuses reach one client, the last one applied wins; for example,
                // with statuses A then B, the client keeps B's hours.
                _AuthorizationStatuses
                    .Join(
                        admissions,
                        s => s.CarePlan.AdmissionUID,
                        admission => admission.AdmissionUID,
                        (s, admission) => new { s, admission })
                    .Join(
                        clients,
                        a => a.admission.ClientUID,
                        client => client.ClientUID,
                        (a, client) => new { a.s, client })
                        .ToList().ForEach(x =>
                        {
                            var (client, s) = (x.client, x.s);
                            client.AuthorizationStatus = s;
                            // Missing hour values become 0.
                            client.CurrentHoursWorkedDay = s.DailyWorkerHoursUsed.GetValueOrDefault();
                            client.CurrentHoursWorkedWeek = s.WeeklyWorkerHoursUsed.GetValueOrDefault();
                            client.AllowedHoursDay = s.DailyWorkerHoursAvailable.GetValueOrDefault();
                            client.AllowedHoursWeek = s.WeeklyWorkerHoursAvailable.GetValueOrDefault();
                        });
                // Init passes false and starts the timer itself; a true value refreshes all
                // bindings and arms the geofence timer here.
                if (calculateGeofence)
                {
                    //Call onPropertyChanged(null) to refresh all.
                    OnPropertyChanged(null);

                    StartGeofenceTimer();
                }


                // For example, 5 clients where 2 have no authorized admission return 3.
                return clients.Where(x => x.AdmissionList?.Count > 0).ToList();
            }
            catch (Exception ex)
            {
                ExceptionHandler.TrackError(ex);
                // Errors are logged and yield an empty list, so the screen shows no clients, not a
                // partial set.
                return new List<Client>();
            }
        }

        /// <summary>
        /// On true, location validation and visit creation start without being awaited, and
        /// IsRunning is cleared at once. CreateVisit marks the screen busy again when it runs.
        /// </summary>
        protected override void CheckOverAuthCallback(bool retval, ICarePlan carePlan)
        {
            if (retval)
            {
                SelectClientValidateLocation(_SelectedClient, carePlan).ConfigureAwait(false);
            }
            IsRunning = false;
        }

        /// <summary>
        /// Sends the client to the Care plan screen if multiple care plans are avlaible, or start the visit
        /// if its only got 1 care plans.
        /// </summary>
        /// <param name="client"></param>
        /// <returns></returns>
        internal async Task<bool> SelectClient(Client client)
        {
            // A null client does nothing and still returns true.
            if (client != null)
            {
                // Cancels location work started with the current source; only Init creates a new
                // source.
                _CancellationToken.Cancel();
                SetStatusOnMainThread(true, PROCESSING_PROCESSING);

                try
                {
                    List<ICarePlan> carePlans = new List<ICarePlan>();
                    List<CarePlan> defaultCarePlans = new List<CarePlan>();
                    List<CaseAssignment> caseAssignments = CaseAssignmentFactory.GetForWorker(Database,
                                                                                                AuthenticationService.CurrentUser.WorkerUID,
                                                                                                AuthenticationService.CurrentUser.EnterpriseUID);
                    List<Employment> employmentList = EmploymentFactory.GetForWorker(Database,
                                                                                    AuthenticationService.CurrentUser.WorkerUID, DateTime.Now,
                                                                                    AuthenticationService.CurrentUser.EnterpriseUID);
                    List<Admission> admissions = AdmissionFactory.GetForClientSyncID(Database, client.SyncID, true);
                    List<Admission> admissionList = new List<Admission>();
                    foreach (Admission a in admissions)
                    {
                        if (a.IsUserAuthorized(employmentList, caseAssignments))
                        {
                            admissionList.Add(a);
                        }
                    }
                    // No authorized admission: the busy flag is cleared and an error is shown. The
                    // geofence timer, stopped by SelectClient(Guid), stays stopped.
                    if (admissionList.Count == 0)
                    {
                        SetStatusOnMainThread(false, null);
                        ShowErrorMessage("There isn't an active admission for this client.  Contact your supervisor.", "Start Visit", "OK", null, null);
                    }
                    else
                    {
                        CurrentUser user = AuthenticationService.CurrentUser;
                        foreach (Admission admission in admissionList)
                        {
                            if(admission.CarePlansDB != null)
                            {
                                // Same filter as LookupCarePlans: plans without a required
                                // schedule that the user is authorized for.
                                foreach (AdmissionCarePlan cp in admission.CarePlansDB.Where(x => !x.RequireSchedule))
                                {
                                    if (cp.IsUserAuthorized(user))
                                        carePlans.Add(cp);
                                }
                            }
                            // Also check for default care plans
                            if (admission.DefaultCarePlans?.Count > 0)
                            {
                                foreach (DefaultClientCarePlan defaultCarePlan in admission.DefaultCarePlans)
                                {
                                    // For each default plan reference, the first authorized plan
                                    // not already taken is added, and the break then moves on to
                                    // the next reference. Duplicates are checked by CarePlanUID
                                    // across the default plans of all admissions.
                                    foreach (CarePlan cp in CarePlanFactory.GetForCarePlanUID(Database, user.EnterpriseUID, defaultCarePlan.CarePlanUID))
                                    {
                                        if (cp.IsUserAuthorized(user))
                                        {
                                            if (!defaultCarePlans.Where(x => x.CarePlanUID == cp.CarePlanUID).Any())
                                            {
                                                cp.AdmissionUID = admission.AdmissionUID;
                                                defaultCarePlans.Add(cp);
                                                carePlans.Add(cp);
                                                break;
                                            }
                                        }
                                    }
                                }
                            }  
                        }// end care plan loop


                        // Now that we have all the entire list of care plans, decide what to do
                        if (carePlans.Count == 0)
                        {
                            ShowMessage("There wasn't a care plan setup for this client or you weren't authorized so a visit couldn't be started.", "Start Visit", null, null, null);
                            SetStatusOnMainThread(false, null);
                        }
                        else if (carePlans.Count == 1)
                        {
                            // With exactly one plan, the client's authorization figures are copied
                            // onto it so CheckOverAuth sees the current usage.
                            ICarePlan carePlan = carePlans[0];
                            carePlan.AuthorizationStatus = client.AuthorizationStatus;
                            carePlan.CurrentHoursWorkedDay = client.CurrentHoursWorkedDay;
                            carePlan.CurrentHoursWorkedWeek = client.CurrentHoursWorkedWeek;
                            carePlan.AllowedHoursDay = client.AllowedHoursDay;
                            carePlan.AllowedHoursWeek = client.AllowedHoursWeek;
                            MobileSupport support = GetMobileSupport();
                            _SelectedClient = client;
                            await CheckOverAuth(carePlan, support);
                            // Cleared here after CheckOverAuth returns; CheckOverAuthCallback also
                            // sets IsRunning false.
                            SetStatusOnMainThread(false, null);
                        }
                        else
                        {
                            // With several plans, the user picks one on the next page, which is
                            // keyed by the client's sync id. The busy flag is not cleared on this
                            // path.
                            MainThread.BeginInvokeOnMainThread(() =>
                            {
                                _RouterService.NavigateTo("VisitSelectCarePlanPage" + "?ClientSyncID=" + client.SyncID.ToString());
                            });
                        }
                    }
                    // Refreshes every binding, including IsIdle and any client values changed
                    // above.
                    OnPropertyChanged(null);
                }
                catch (Exception ex)
                {
                    ExceptionHandler.TrackError(ex);
                    ShowMessage("There was an error attempting to start this visit.", "Start Visit", null, null, null);
                    SetStatusOnMainThread(false, null);
                    OnPropertyChanged(null);
                }
            }
            return true;
        }
        /// <summary>
        /// Returns false when location services are off; otherwise it returns CreateVisit's result.
        /// On an error it shows a message, clears the busy flag and returns false.
        /// </summary>
        internal async Task<bool> SelectClientValidateLocation(Client client, ICarePlan carePlan)
        {
            bool isEnabled = false;
            try
            {
                isEnabled = await ValidateLocation().ConfigureAwait(false);
                if (!isEnabled)
                {
                    // The prompt's callback clears the busy state whichever button is pressed, and
                    // opens the device settings only for "Open Settings".
                    ShowErrorMessage("Make sure location services is enabled before starting or ending visits otherwise your location cannot be verified.", "Location Services", "Open Settings", "Cancel", async (retval) =>
                    {
                        SetStatusOnMainThread(false, null);
                        OnPropertyChanged(null);
                        if (retval)
                        {
                            await MainThread.InvokeOnMainThreadAsync(async () =>
                            {
                                Locator.Current.GetService<ILocationService>().OpenSettings();
                            });
                        }
                    });
                }
                else
                {
                    isEnabled = await CreateVisit(client, carePlan);
                }
                return isEnabled;
            }
            catch (Exception ex)
            {
                ExceptionHandler.TrackError(ex);
                ShowErrorMessage("There was an error attempting to select the client. Please Try Again.", "Select Client", null, null, null);
                // Set directly on the calling thread, not through SetStatusOnMainThread.
                IsRunning = false;
                OnPropertyChanged(null);                
            }
            return isEnabled;
        }

        /// <summary>
        /// Runs the location check on the main thread and hands its outcome back through a
        /// TaskCompletionSource, so a caller on any thread can await it. Exceptions reach the
        /// caller through SetException, not through the main-thread task, which is not awaited.
        /// </summary>
        public Task<bool> ValidateLocation()
        {
            var locationTaskCompletionSource = new TaskCompletionSource<bool>();
            MainThread.InvokeOnMainThreadAsync(async () =>
            {
                try
                {
                    locationTaskCompletionSource.SetResult(await _LocationService.IsLocationEnabled(_CancellationToken.Token));
                }
                catch (Exception ex)
                {
                    locationTaskCompletionSource.SetException(ex);
                }
            });
            return locationTaskCompletionSource.Task;


        }
        /// <summary>
        /// Always returns true. On failure it logs the error, shows a message and clears the busy
        /// flag. On success the busy flag stays set while the app navigates to the visit page.
        /// </summary>
        internal async Task<bool> CreateVisit(Client client, ICarePlan selectedCarePlan)
        {
            
            SetStatusOnMainThread(true, PROCESSING_STARTING_VISIT);
            try
            {
                // Now we can create the new visit
                Visit visit = Locator.Current.GetService<IVisitService>()
                    .StartVisit(AuthenticationService.CurrentUser.WorkerUID, client, selectedCarePlan);
                // The new visit's id is passed to the detail page in the route's query string.
                await _RouterService.NavigateTo("VisitDetailPage" + $"?VisitID={visit.Id}", true);
            }
            catch (Exception ex)
            {
                ExceptionHandler.TrackError(ex);
                // set status to back to default
                ShowMessage("There was an error attempting to start this visit.", "Start Visit", null, null, null);

                SetStatusOnMainThread(false, null);
            }
            OnPropertyChanged(null);
            return true;
        }

        /// <summary>
        /// Posts the change to the main thread and returns at once. A null or blank status leaves
        /// the current text unchanged.
        /// </summary>
        public void SetStatusOnMainThread(bool isRunning, string status)
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                SetRunning(isRunning);
                if (!string.IsNullOrWhiteSpace(status))
                {
                    ProcessingStatus = status;
                }
            });
        }

        public void SetRunning(bool b)
        {
            IsRunning = b;
            // A null property name refreshes every binding, which is how IsIdle picks up the new
            // value.
            OnPropertyChanged(null);
        }
        #endregion

        #region "GPS"
        /// <summary>
        /// OYLY CALL THIS FROM THE MAIN THREAD
        /// </summary>
        /// <param name="currentVisitOnly"></param>
        /// <param name="updateProcessingStatus"></param>
        /// <returns></returns>
        public async Task<bool> CalculateGeofence(bool currentVisitOnly, bool updateProcessingStatus)
        {
            // When requested, the busy flag is set on the main thread and awaited before the
            // location lookup starts.
            if (updateProcessingStatus)
            {
                await MainThread.InvokeOnMainThreadAsync(() =>
                {                    
                    SetRunning(true);
                });
            }
            
            // Assigned on the calling thread, which is why the method must run on the main thread.
            ProcessingStatus = PROCESSING_CHECKING_LOCATION;            
            int clientSyncID = 0;
            int enterpriseUID = 0;
            int maxDistance = 0;


            // Zero client, enterprise and distance values are passed, the same as in the
            // background path.
            GeoCoords geoCoords = await GetLocation(true, clientSyncID, enterpriseUID, maxDistance);
            if (geoCoords.IsEnabled)
            {
                // The busy flag is cleared inside CompleteGeofenceUpdate when
                // updateProcessingStatus is true.
                CompleteGeofenceUpdate(geoCoords, updateProcessingStatus);
               
            }
            else
            {
                // If GPS isn't enabled then we aren't going to calculate it
                // loading stays spinning
                if (updateProcessingStatus)
                {
                    // Clears the busy flag; client distances keep their previous values.
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        SetRunning(false);
                    });
                }
            }
            return true;
        }

        public Task<GeoCoords> GetLocation(bool quickCheck, int clientUID, int enterpriseUID, int maxDistance)
        {
            // Uses the instance's current token, so cancelling it in SelectClient(Client) also
            // cancels a lookup in flight.
            return _LocationService.GetGeoCoordinatesAsync(false, clientUID, enterpriseUID, maxDistance, _CancellationToken.Token);
            
        }

        /// <summary>
        /// Timer-driven path that never touches the busy flag itself. When location is unavailable,
        /// it attaches _Enterprise to clients that lack one and refreshes bindings only if at least
        /// one client changed.
        /// </summary>
        public async Task<bool> CalculateGeofenceBackground(bool currentVisitOnly)
        {
            GeoCoords geoCoords = await GetLocation(true, 0, 0, 0);
            if (geoCoords.IsEnabled)
            {
                CompleteGeofenceUpdate(geoCoords, false);
            }
            else
            {
                bool needsRefresh = false;
                // Set the enterprise dependencey
                foreach(Client c in this.Clients)
                {
                    if(c.Enterprise == null)
                    {
                        c.Enterprise = _Enterprise;
                        needsRefresh = true;
                    }
                }
                if(needsRefresh)
                {
                    OnPropertyChanged(null);
                }
            }
            return true;
        }

        /// <summary>
        /// Works on a copy of _Clients. For each client, the allowed radius is the client's
        /// override or the enterprise's GPSMaxRange in feet; the nearest geolocated address is
        /// measured against the device location, and the in-range flag and distance text are set.
        /// Errors are logged and the method still returns true.
        /// </summary>
        private bool CompleteGeofenceUpdate(GeoCoords coordinates, bool updateProcessingStatus)
        {
            try
            {
                List<Client> clients = new List<Client>();
                if (_Clients != null)
                {
                    foreach (Client c in _Clients)
                    {
                        clients.Add(c);
                    }
                }

                // At this point we have the GPS location lattitude and longitude
                long closestDistance = Int64.MaxValue;
                // closestDistance is reset for each client and stays at Int64.MaxValue when the
                // client has no geolocated address.
                long distance = -1;
                foreach (Client client in clients)
                {
                    client.Enterprise = Enterprise;
                    int acceptableDistance = client.OverrideGPSMaxRangeFeet ?? Enterprise.GPSMaxRange;
                    closestDistance = Int64.MaxValue;
                    foreach (ClientAddress address in client.GetAddresses(Database))
                    {
                        if (address.HasGeoLocation)
                        {
                            // Address coordinates are converted to double; the helper returns the
                            // distance in feet.
                            distance = LocationHelper.GetDistanceInFeet(
                                                new Microsoft.Maui.Devices.Sensors.Location(Convert.ToDouble(address.Latitude), Convert.ToDouble(address.Longitude)),
                                                new Microsoft.Maui.Devices.Sensors.Location(coordinates.Latitude, coordinates.Longitude)
                                            );

                            if (distance < closestDistance)
                            {
                                closestDistance = distance;
                            }
                        }
                        // Stops at the first address found within range, so GeofenceDistance may
                        // not be the minimum. With a range of 500 and addresses at 300 then 100,
                        // it stays 300.
                        if (closestDistance <= acceptableDistance)
                        {
                            // For efficency, if we found one inside the range
                            // no need to look at the rest
                            break;
                        }
                    }

                    client.GeofenceDistance = closestDistance;
                    client.IsInRange = closestDistance <= acceptableDistance;

                    // Figure out how far away in miles and tenths from the range
                    if (closestDistance <= acceptableDistance)
                    {
                        client.IsInRange = true;
                        client.DistanceToRange = "0 (ft)";
                    }
                    else
                    {
                        client.IsInRange = false;
                        // numMilesToNeg holds the excess distance in feet beyond the allowed
                        // radius.
                        decimal numMilesToNeg = Convert.ToDecimal(closestDistance - acceptableDistance);
                        // Over 2,640 ft the excess is shown in miles, and over 2,640,000 ft it
                        // shows "No Address". A client with no geolocated address (Int64.MaxValue)
                        // always lands in that case. For example, an excess of 3,960 ft shows
                        // "0.75 (miles)".
                        if (numMilesToNeg > 2640)
                        {
                            if (numMilesToNeg > 2640000)
                            {
                                client.DistanceToRange = "No Address";
                            }
                            else
                            {
                                client.DistanceToRange = (numMilesToNeg / 5280).ToString("###,###,##0.00") + " (miles)";
                            }
                        }
                        else
                        {
                            // Shorter distances are shown in whole feet, for example 1200 as
                            // "1,200 (ft)".
                            client.DistanceToRange = ((numMilesToNeg)).ToString("###,##0") + " (ft)";
                        }
                    }
                }
                if (updateProcessingStatus)
                {
                    // Not awaited, so the busy flag clears some time after this method returns.
                    MainThread.InvokeOnMainThreadAsync(() =>
                    {
                        SetRunning(false);
                    });
                }
                
            }
            catch (Exception ex)
            {
                ExceptionHandler.TrackError(ex);
            }
            return true;
        }
        #endregion
    }
}
