/*
 * Backs a home screen for the signed-in worker. LoadData reads from the local database: the
 * current and previous visit, the last sync time, counts of visits pending sync and incomplete
 * visits, the enterprise support settings and hours worked this week. It then raises a change
 * notification with a null name so bound views re-read every property. Commands either route to
 * visit, history and schedule pages through an IRoutingService resolved from Splat's locator, or
 * start a server sync; OnServerSyncCompleted clears the syncing flag and reloads. Most getters
 * derive display state from the private fields LoadData fills, so they show defaults until a load
 * finishes.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using IxnoTo.EltaNix.Common;
using IxnoTo.EltaNix.Models.Visits;
using IxnoTo.EltaNix.Models.Workers;
using IxnoTo.EltaNix.Common.Utilities;
using IxnoTo.EltaNix.Models;
using IxnoTo.EltaNix.Models.Account;
using IxnoTo.EltaNix.Services;
using Splat;
using IxnoTo.EltaNix.Services.Routing;
using Microsoft.Maui.ApplicationModel;


namespace IxnoTo.EltaNix.ViewModels
{
    class MainPageViewModel : BaseViewModel
    {
        /// <summary>
        /// Null until LoadData finds a user record; ShowOver24Hours and LastSyncIcon treat null as
        /// overdue, and LastSyncTime shows it as blank.
        /// </summary>
        private DateTime? _LastSyncTime;
        private int _ExceptionCount;
        private int _PendingVisitCount;
        private int _MessageCount;
        private bool _IsSchedulingEnabled; 
        private IRoutingService _RoutingService;
        /// <summary>
        /// Tri-state: null means CheckIfCDSAttendant has not run yet; true means no employment
        /// record for the worker has a positive ClientUID.
        /// </summary>
        private bool? _IsNotCDSAttendant;

        public bool IsSyncing { get; set; }

        public string WelcomeMessage { get; set; }

        public string WelcomeTitle { get; set; }

        public bool RequireSchedule { get; set; }

        /// <summary>
        /// Replaced by the enterprise's ScheduleWindow in LoadData when a support record exists.
        /// </summary>
        private decimal _ScheduleWindow = 12;

        public TimeSpan HoursWorkedCurrentWeek { get; set; } = TimeSpan.Zero;

        /// <summary>
        /// Returned by CurrentVisit when there is no current visit, so bindings get an object
        /// rather than null.
        /// </summary>
        private Visit _BlankVisit = new Visit();

        /// <summary>
        /// Can become null after InitializeVisits when no current visit exists; several properties
        /// branch on that null.
        /// </summary>
        private Visit _CurrentVisit = new Visit(); 

        /// <summary>
        /// Starts as an empty Visit, whose empty Id makes HasPreviousVisit false.
        /// </summary>
        private Visit _PreviousVisit = new Visit();


        public ICommand StartCommand { get; set; }

        public ICommand SyncCommand { get; set; }

        public ICommand PendingVisitsCommand { get; set; }

        public ICommand ExceptionVisitsCommand { get; set; }

        public ICommand MessagesCommand { get; set; }

        public ICommand OpenPreviousCommand { get; set; }

        public ICommand StartScheduleCommand { get; set; }

        public ICommand OpenScheduleCommand { get; set; }

        /// <summary>
        /// Whole days are folded into hours and seconds are dropped, e.g. 1 day 3 h 15 m gives "27
        /// hours 15 minutes".
        /// </summary>
        public string HoursWorkedText
        {
            get
            {
               return $"{HoursWorkedCurrentWeek.Days * 24 + HoursWorkedCurrentWeek.Hours} hours {HoursWorkedCurrentWeek.Minutes} minutes";
            }
        }

        /// <summary>
        /// The visit service's current visit is cleared here, before any load runs, and the routing
        /// service is resolved once for all navigation commands.
        /// </summary>
        public MainPageViewModel() : base()
        {

            StartCommand = new RelayCommand(StartVisit);

            PendingVisitsCommand = new RelayCommand(OpenPendingVisits);

            ExceptionVisitsCommand = new RelayCommand(OpenExceptionVisits);

            MessagesCommand = new RelayCommand(OpenMessages);

            SyncCommand = new RelayCommand(RunSync);

            OpenPreviousCommand = new RelayCommand(OpenPreviousVisit);

            OpenScheduleCommand = new RelayCommand(OpenSchedule);

            VisitService.ClearCurrentVisit();

            _RoutingService = Locator.Current.GetService<IRoutingService>();

            _MessageCount = 0;
        }

        public void Dispose()
        { 
        }

        /// <summary>
        /// True when never synced or when the last sync is more than one day old, e.g. synced
        /// Monday 09:00 and read Tuesday 09:01.
        /// </summary>
        public bool ShowOver24Hours
        {
            get
            {
                if(_LastSyncTime.HasValue)
                {
                    return _LastSyncTime.Value.AddDays(1) < DateTime.Now;
                }

                return true;
            }
        }

        public bool IsSchedulingEnabled
        {
            get
            {
                return _IsSchedulingEnabled;
            }
        }

        /// <summary>
        /// Fetches up to two recent visits so that, if the newest is the current visit, the one
        /// before it is still available as the previous visit. With no current visit, the newest
        /// becomes previous; with no recent visits, previous stays an empty Visit.
        /// </summary>
        private void InitializeVisits()
        {
            _CurrentVisit = VisitFactory.GetCurrentVisit(Database, AuthenticationService.CurrentUser.WorkerUID, AuthenticationService.CurrentUser.EnterpriseUID, false);
                 
            _PreviousVisit = new Visit();

            var mostRecent = VisitFactory.GetMostRecentVisits(Database, AuthenticationService.CurrentUser.WorkerUID, AuthenticationService.CurrentUser.EnterpriseUID , 2);
            foreach(var visit in mostRecent)
            {
                if(_CurrentVisit == null || _CurrentVisit.Id != visit.Id)
                {
                    _PreviousVisit = visit;
                    break; 
                }
            }
            OnPropertyChanged(null);
        }

        public void SetSyncing(bool b)
        {
            IsSyncing = b;
            OnPropertyChanged(nameof(IsSyncing));
        }

        /// <summary>
        /// Ends the syncing state started by RunSync and reloads everything, so counts and sync
        /// time reflect the new server data.
        /// </summary>
        public override void OnServerSyncCompleted()
        {
            SetSyncing(false);
            InitializeData();
        }

        /// <summary>
        /// More than 7 days old or never synced gives the error icon, more than 2 days the warning
        /// icon, otherwise info; e.g. synced 3 days ago gives the warning icon.
        /// </summary>
        public string LastSyncIcon
        {
            get
            {
                if(_LastSyncTime.HasValue)
                {
                    if(_LastSyncTime.Value < DateTime.Now.AddDays(-7))
                    {
                        return "error.png";
                    }
                    else if(_LastSyncTime.Value < DateTime.Now.AddDays(-2))
                    {
                        return "warning.png";
                    }
                    else
                    {
                        return "info.png";
                    }
                }
                else
                {
                    return "error.png";
                }
            }
        }

        /// <summary>
        /// Because InitializeData is async void, Task.Run completes at its first await, so the
        /// returned true does not wait for loading to finish.
        /// </summary>
        public async Task<bool> Initialize()
        {
            await Task.Run(() =>
            {
                InitializeData();
            });
            
            return true;
        }

        /// <summary>
        /// Both paths raise a full property notification so the view refreshes even after a failed
        /// load; exceptions are tracked, not rethrown.
        /// </summary>
        private async void InitializeData()
        {
            try
            {
                await LoadData();
                OnPropertyChanged(null);
            }
            catch(Exception ex)
            {
                ExceptionHandler.TrackError(ex);
                OnPropertyChanged(null); 
            }

        }

        /// <summary>
        /// Tests the field for null, not for an empty Id, unlike StartVisit.
        /// </summary>
        public bool HasCurrentVisit
        {
            get
            {
                return _CurrentVisit != null;
            }
        }

        public bool NotHasCurrentVisit
        {
            get
            {
                return _CurrentVisit == null;
            }
        }

       
        /// <summary>
        /// Uses the employment records returned for the worker at the current time; a single record
        /// with a positive ClientUID is enough to end the scan with false.
        /// </summary>
        private void CheckIfCDSAttendant()
        {
            var isAttendant = true;

            // if there is an employment record associated with a client, then this user is a CDS attendant
            var employmentRecords = EmploymentFactory.GetForWorker(Database, AuthenticationService.CurrentUser.WorkerUID, DateTime.Now, AuthenticationService.CurrentUser.EnterpriseUID);
             
            foreach (var employment in employmentRecords)
            {
                if(employment.ClientUID > 0)
                {
                    isAttendant = false;
                    break; 
                }
            }

            _IsNotCDSAttendant = isAttendant;

             OnPropertyChanged(null); 
        }

        /// <summary>
        /// Hidden whenever a current visit exists. When a schedule is required, it is hidden for
        /// workers whose flag is true. On first read it can run CheckIfCDSAttendant, which itself
        /// raises a full property notification.
        /// </summary>
        public bool ShowStartButton
        {
            get
            {
                if (_CurrentVisit == null)
                {
                    if (RequireSchedule)
                    {
                        if(!_IsNotCDSAttendant.HasValue)
                        {
                            CheckIfCDSAttendant();
                        }

                        if(_IsNotCDSAttendant.Value == true)
                        {
                            return false; 
                        }

                        return true; 

                    }

                   return true;                
                }
              
                return false;
            }
        }

        public Visit CurrentVisit
        {
            get
            {
                if(_CurrentVisit != null)
                {
                    return _CurrentVisit;
                }

                return _BlankVisit;
            }
        }

        public bool HasPreviousVisit
        {
            get
            {
                return _PreviousVisit != null && _PreviousVisit.Id != Guid.Empty;
            }
        }

        public Visit PreviousVisit
        {
            get
            {
                return _PreviousVisit;
            }
        }

        /// <summary>
        /// Relies on VisitStart having a value whenever IsStarted is true; the result looks like
        /// "&lt;ClientName&gt; Started At Monday 09:30 AM" in local time.
        /// </summary>
        public string CurrentVisitText
        {
            get
            {
                if(_CurrentVisit != null && _CurrentVisit.IsStarted)
                {
                    return _CurrentVisit.ClientName + " Started At " + _CurrentVisit.VisitStart.Value.ToLocalTime().ToString("dddd hh:mm tt");
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Navigation is marshalled to the main thread; a null visit or one with an empty Id goes
        /// to client selection, otherwise to that visit's detail page.
        /// </summary>
        public void StartVisit()
        {
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                if(_CurrentVisit == null || _CurrentVisit.Id == Guid.Empty)
                {                    
                    await _RoutingService.NavigateTo("VisitSelectClientPage", true); 
                }  
                else
                {
                    await _RoutingService.NavigateTo($"VisitDetailPage?VisitID={_CurrentVisit.Id}", true);
                } 
                
            });
        }

        /// <summary>
        /// Navigation is not awaited; the continuation does nothing with the result.
        /// </summary>
        public void OpenSchedule()
        {
            _RoutingService.NavigateTo("ScheduleListPage", true).ContinueWith((x) =>
            { 
           
            });
        }

        /// <summary>
        /// The flag set here is cleared in OnServerSyncCompleted; the sync is given an empty
        /// object-type array.
        /// </summary>
        public void RunSync()
        {
            SetSyncing(true); 
            ServerSyncService.ScheduleSync(AuthenticationService.CurrentUser.UserUID, AuthenticationService.CurrentUser.SyncID, new SyncObjectTypes[] { }, HttpClient, Database, AnalyticsService);
        } 

        public void OpenPendingVisits()
        {
            _RoutingService.NavigateTo("VisitHistoryPage?PageType=11", true).ContinueWith((x) =>
            {

            });
        }

        /// <summary>
        /// Uses whatever _PreviousVisit holds, including an empty Id when HasPreviousVisit is
        /// false.
        /// </summary>
        public void OpenPreviousVisit()
        {
            _RoutingService.NavigateTo($"VisitDetailPage?id={_PreviousVisit.Id}", true).ContinueWith((x) =>
            {

            });
        }

        public void OpenExceptionVisits()
        {
            _RoutingService.NavigateTo("VisitHistoryPage?PageType=10", true).ContinueWith((x) =>
            {

            });
        }

        public void OpenMessages()
        {
        }

        /// <summary>
        /// Assigned values are ignored; the text switches on whether the current visit has started.
        /// </summary>
        public string OpenVisitText
        {
            set { }
            get
            {
                if(_CurrentVisit != null && _CurrentVisit.IsStarted)
                {
                    return "Open Pending Visit";
                }
                
                return "Start New Visit";
            }
        }

        public int ExceptionCount
        {
            get
            {
                return _ExceptionCount;
            }
        }

        public int MessageCount
        {
            get
            {
                return _MessageCount;
            }
        }

        public int PendingSyncCount
        {
            get
            {
                return _PendingVisitCount;
            }
        }
        
        /// <summary>
        /// Derived from the count LoadData stores, so it stays false until a load completes.
        /// </summary>
        public bool HasVisitsPendingSync
        {
            get
            {
                return _PendingVisitCount > 0;
            }
        }

        public bool HasExceptionVisits
        {
            get
            {
                return _ExceptionCount > 0;
            }
        }

        /// <summary>
        /// Blank when never synced or when the timestamp is at or before the fixed cutoff;
        /// otherwise abbreviated day, month, day of month and 12-hour time.
        /// </summary>
        public string LastSyncTime
        {
            get
            {
                if(_LastSyncTime.HasValue)
                {
                    if(_LastSyncTime.Value > new DateTime(2020, 01, 01))
                    {
                        return _LastSyncTime.Value.ToString("ddd MMM dd hh:mm tt");
                    }

                    return "";
                }

                return "";
            }
        }

        /// <summary>
        /// Always returns true; failures are tracked instead of propagating. With no signed-in user
        /// it logs out rather than loading.
        /// </summary>
        private async Task<bool> LoadData()
        {
            try
            {
                if (AuthenticationService.CurrentUser != null)
                {
                    // Visits are only initialized when a visit service exists; the remaining loads
                    // still run.
                    if (VisitService != null)
                    {
                        InitializeVisits();
                    }

                    var user = await Task.Run(() => UserFactory.GetForSyncID(Database, AuthenticationService.CurrentUser.SyncID)); 

                    if(user != null)
                    {
                        _LastSyncTime = user.LastSyncTime;
                    } 

                    // Both counts come from the full lists returned by the factory, counted on
                    // background tasks.
                    _PendingVisitCount = await Task.Run(() => VisitFactory.GetPendingSync(Database, AuthenticationService.CurrentUser.WorkerUID, AuthenticationService.CurrentUser.EnterpriseUID).Count); 
                    _ExceptionCount = await Task.Run(() => VisitFactory.GetIncomplete(Database, AuthenticationService.CurrentUser.WorkerUID, AuthenticationService.CurrentUser.EnterpriseUID).Count);

                    var mobileSupport = MobileSupportFactory.GetForEnterprise(Database, AuthenticationService.CurrentUser.EnterpriseUID);

                    // Without a support record, the welcome text, schedule settings and window
                    // keep their previous values.
                    if(mobileSupport != null)
                    {                        
                        WelcomeMessage = mobileSupport.WelcomeMessage;
                        WelcomeTitle = mobileSupport.WelcomeTitle;
                        RequireSchedule = mobileSupport.RequireSchedule;
                        _ScheduleWindow = mobileSupport.ScheduleWindow;
                        _IsSchedulingEnabled = mobileSupport.EnableScheduling;
                    }

                    // Falls back to a default title when the enterprise leaves it blank.
                    if(string.IsNullOrWhiteSpace(WelcomeTitle))
                    {
                        WelcomeTitle = "Welcome";
                    }

                    var hours = AuthorizationUtilizationHelper.GetHoursWorkedForWeek(Database, mobileSupport, AuthenticationService.CurrentUser);

                    // The decimal hours become a TimeSpan, e.g. 37.5 becomes 1 day 13 h 30 m,
                    // which HoursWorkedText shows as "37 hours 30 minutes".
                    HoursWorkedCurrentWeek = TimeSpan.FromHours(Convert.ToDouble(hours));

                    // run a check of what the user is 
                    CheckIfCDSAttendant(); 
                }
                else
                {
                    await AuthenticationService.LogOut();
                }
                OnPropertyChanged(null);
            }
            catch(Exception ex)
            {
                ExceptionHandler.TrackError(ex);
            }

            return true;
        }

        public bool HasWelcomeMessage
        {
            get
            {
                return !string.IsNullOrWhiteSpace(WelcomeMessage);
            }
        }
    }
}
