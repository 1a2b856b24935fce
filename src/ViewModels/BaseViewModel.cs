/*
 * Common base for view models. It implements change notification that is always raised on the main
 * thread and lazily resolves shared services from the Splat locator. It also offers helpers for
 * dialogs, alerts, navigation and per-enterprise MobileSupport settings. StartGPSListening wraps
 * the geolocator plugin: each position or error event becomes a GeoCoords passed to the
 * overridable PositionChanged, and StopGPSListening detaches again. ValidateLocation checks on the
 * main thread whether location is enabled, and ValidationLocationServices prompts the user to open
 * settings when it is not.
 */
using IxnoTo.EltaNix.Common.Utilities;
using IxnoTo.EltaNix.Models;
using IxnoTo.EltaNix.Services;
using IxnoTo.EltaNix.Services.Database;
using IxnoTo.EltaNix.Services.Location;
using IxnoTo.EltaNix.Services.Routing;
using GeolocatorPlugin;
using GeolocatorPlugin.Abstractions;
using Splat;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using static GeolocatorPlugin.CrossGeolocator;
using System.Timers;
using IxnoTo.EltaNix.ViewModels.Common;

namespace IxnoTo.EltaNix.ViewModels
{
    // Used for simple Views that don't need a Parameter passed in
    public class BaseViewModel : INotifyPropertyChanged
    {
        #region Fields
        /// <summary>
        /// Service caches, each filled on first access by the matching property below and kept for
        /// this instance's lifetime.
        /// </summary>
        IDatabaseConnection _DatabaseConnection;
        IHttpClient _HttpClient;
        IAlertService _AlertService;
        IAuthenticationService _AuthenticationService;
        IAnalyticsService _AnalyticsService;
        IRoutingService _RoutingSerivce;
        IVisitService _VisitService;
        ILocationService _LocationService;
        ILocalNotificationManagerService _LocalNotificationManagerService;
        bool _isBusy;
        #endregion
        #region Constructor
        protected BaseViewModel()
        {

        }
        #endregion
        #region Properties

        /// <summary>
        /// Never returns null: when the factory has no settings for the enterprise, a default
        /// MobileSupport is used.
        /// </summary>
        protected MobileSupport GetMobileSupport(int enterpriseUID)
        {
            MobileSupport mobileSupport = MobileSupportFactory.GetForEnterprise(Database, enterpriseUID);
            if(mobileSupport == null)
            {
                mobileSupport = new MobileSupport();
            }
            return mobileSupport;
        }
        /// <summary>
        /// Without a logged-in user there is no enterprise to look up, so defaults are returned.
        /// </summary>
        public MobileSupport GetMobileSupport()
        {
            if(AuthenticationService.IsLoggedIn() && AuthenticationService.CurrentUser != null)
            {
                return GetMobileSupport(AuthenticationService.CurrentUser.EnterpriseUID);            
            }
            return new MobileSupport();
        }
        /// <summary>
        /// Each service property resolves from Locator.Current on first read and caches the result.
        /// A null result is not cached, so a later read asks the locator again.
        /// </summary>
        protected IRoutingService RoutingService
        {
            get
            {
                if (_RoutingSerivce == null)
                {
                    _RoutingSerivce = Locator.Current.GetService<IRoutingService>();
                }
                return _RoutingSerivce;
            }

        }
        protected ILocationService LocationService
        {
            get
            {
                if(_LocationService == null)
                {
                    _LocationService = Locator.Current.GetService<ILocationService>();
                }
                return _LocationService;
            }
        }
        protected IAnalyticsService AnalyticsService
        {
            get
            {
                if (_AnalyticsService == null)
                {
                    _AnalyticsService = Locator.Current.GetService<IAnalyticsService>();
                }
                return _AnalyticsService;
            }
        }
        protected IDatabaseConnection Database
        {
            get
            {
                if(_DatabaseConnection == null)
                {
                    _DatabaseConnection = Locator.Current.GetService<IDatabaseConnection>();
                }
                return _DatabaseConnection;
            }
        }
        protected IHttpClient HttpClient
        {
            get
            {
                if (_HttpClient == null)
                {
                    _HttpClient = Locator.Current.GetService<IHttpClient>();
                }
                return _HttpClient;
            }
        }
        protected IAuthenticationService AuthenticationService
        {
            get
            {
                if (_AuthenticationService == null)
                {
                    _AuthenticationService = Locator.Current.GetService<IAuthenticationService>();
                }
                return _AuthenticationService;
            }
        }
        protected IVisitService VisitService
        {
            get
            {
                if (_VisitService == null)
                {
                    _VisitService = Locator.Current.GetService<IVisitService>();
                }
                return _VisitService;
            }
        }
        protected IAlertService AlertService
        {
            get
            {
                if (_AlertService == null)
                {
                    _AlertService = Locator.Current.GetService<IAlertService>();
                }
                return _AlertService;
            }
        }
        /// <summary>
        /// Public, unlike the other service accessors, but resolved and cached the same way.
        /// </summary>
        public ILocalNotificationManagerService LocalNotificationManagerService
        {
            get
            {
                if (_LocalNotificationManagerService == null)
                {
                    _LocalNotificationManagerService = Locator.Current.GetService<ILocalNotificationManagerService>();
                }
                return _LocalNotificationManagerService;

            }
        }
        public string Title { get; set; }
        /// <summary>
        /// Raises only IsBusy and, unlike SetProperty, notifies even when the value is unchanged.
        /// </summary>
        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                _isBusy = value;
                OnPropertyChanged("IsBusy");
            }
        }
        /// <summary>
        /// Shared dialog state; the ShowMessage and ShowErrorMessage helpers only forward to it.
        /// </summary>
        public ConfirmationViewModel ConfirmationModel { get; set; } = new ConfirmationViewModel();
        #endregion
        #region Methods
        /// <summary>
        /// With no button texts and no callback, the dialog is purely informational.
        /// </summary>
        public void ShowMessage(string message, string title)
        {
            ShowMessage(message, title, null, null, null);
        }
        /// <summary>
        /// ConfirmationViewModel takes the title before the message, so the arguments are reordered
        /// on the way through.
        /// </summary>
        public void ShowMessage(string message, string title, string confirmText, string cancelText, System.Action<bool> confirmAction)
        {
            ConfirmationModel.ShowMessage(title, message, confirmText, cancelText, confirmAction);
        }
        public void ShowErrorMessage(string message, string title, string confirmText, string cancelText, System.Action<bool> confirmAction)
        {
            ConfirmationModel.ShowErrorMessage(title, message, confirmText, cancelText, confirmAction);
        }
        public virtual void OnServerSyncCompleted()
        {
        }
        public void ShowAlertMessage(string message, string title)
        {
            ShowAlertMessage(message, title, 0);
       }
        /// <summary>
        /// The alert is always shown from the main thread, so this may be called from any thread.
        /// </summary>
        public void ShowAlertMessage(string message, string title, int alertDuration)
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                AlertService.ShowMessage(message, title, alertDuration);
            });
        }

        public Task NavigateToPage(string route)
        {
            return RoutingService.NavigateTo(route);
        }
        public Task NavigateToPage(string route, bool isRoot)
        {
            return RoutingService.NavigateTo(route, isRoot);
        }
        /// <summary>
        /// True when at least one handler, such as a view binding, is attached.
        /// </summary>
        public bool HasBinding()
        {
            return this.PropertyChanged != null;
        }
        #endregion

        #region INotifyPropertyChanged impl
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Always posts the event to the main thread, even when already on it, so the event fires
        /// after this call returns. Background code, such as view models applying server results,
        /// can therefore set properties directly. Exceptions thrown by handlers are logged rather
        /// than propagated.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            try
            {
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        // The handler list is read when the posted action runs, not when it is
                        // queued.
                        if (this.PropertyChanged != null)
                        {
                            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
                        }
                    }
                    catch (Exception ex)
                    {
                        ExceptionHandler.TrackError(ex);
                    }
                });
            }
            catch (Exception ex)
            {
                ExceptionHandler.TrackError(ex);
            }
        }

        /// <summary>
        /// Uses object.Equals, so for reference types without an override only a different instance
        /// counts as a change. Returns whether the value changed and an event was raised.
        /// </summary>
        protected bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            if (Equals(storage, value))
                return false;

            storage = value;

            OnPropertyChanged(propertyName);

            return true;
        }
        /// <summary>
        /// When location is off, shows a dialog offering to open the device settings; confirming
        /// opens them on the main thread. Exceptions are logged and never reach the caller.
        /// </summary>
        protected async Task ValidationLocationServices()
        {
            try
            {
                // Because of ConfigureAwait(false), the alert call below may run off the main
                // thread.
                bool isLocationEnabled = await ValidateLocation().ConfigureAwait(false);
                if (!isLocationEnabled)
                {
                    await this.AlertService.ShowMessage("Make sure location services is enabled before starting or ending visits otherwise your location cannot be verified.", "Location Services", "Open Settings", "Cancel", async (retval) =>
                    {
                        if (retval)
                        {
                            MainThread.BeginInvokeOnMainThread(() =>
                            {
                                   Locator.Current.GetService<ILocationService>().OpenSettings();
                            });
                        }
                    });

                }
                else
                {
                    System.Diagnostics.Debug.WriteLine("Location in validation service is enabled");
                }
           }
            catch (Exception ex)
            {
               ExceptionHandler.TrackError(ex);
            }
        }
        /// <summary>
        /// Runs the location check on the main thread and exposes it as a task that completes with
        /// the check's result or faults with its exception.
        /// </summary>
        public Task<bool> ValidateLocation()
        {
            TaskCompletionSource<bool> locationTaskCompletionSource = new TaskCompletionSource<bool>();
            try
            {
                MainThread.InvokeOnMainThreadAsync(async () =>
                {
                    try
                    {
                        locationTaskCompletionSource.SetResult(await Locator.Current.GetService<ILocationService>().IsLocationEnabled(new CancellationToken()));
                    }
                    catch (Exception ex)
                    {
                        locationTaskCompletionSource.SetException(ex);
                    }
                });
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.Message);
                ExceptionHandler.TrackError(ex);
            }
            return locationTaskCompletionSource.Task;
        }
        /// <summary>
        /// The IsListening guard attaches the handlers only once. Updates are requested no more
        /// often than every 5 seconds and after a minimum distance of 5, with the last argument
        /// false.
        /// </summary>
        public async Task StartGPSListening()      
        {
            if (!CrossGeolocator.Current.IsListening)
            {
                CrossGeolocator.Current.PositionChanged += Current_PositionChanged;
                CrossGeolocator.Current.PositionError += Current_PositionError; 
                await CrossGeolocator.Current.StartListeningAsync(TimeSpan.FromSeconds(5), 5, false);                 
            }
        }
        /// <summary>
        /// Detaches the handlers only while listening, mirroring StartGPSListening.
        /// </summary>
        public async Task StopGPSListening()
        {
            if (CrossGeolocator.Current.IsListening)
            {
                CrossGeolocator.Current.PositionChanged -= Current_PositionChanged;
                CrossGeolocator.Current.PositionError -= Current_PositionError;                
                await CrossGeolocator.Current.StopListeningAsync();
            }
        }
        /// <summary>
        /// No-op hook that subclasses override to receive positions and location-state changes. For
        /// fixes it is called on thread-pool threads; for errors it is called from the geolocator's
        /// error callback.
        /// </summary>
        protected virtual async Task PositionChanged(GeoCoords coordinates)
        {
        }

        /// <summary>
        /// Turns an error into a GeoCoords without coordinates: PositionUnavailable means location
        /// is off but permitted, and Unauthorized means it is off and not permitted. Other errors
        /// are ignored, and the returned task is not awaited.
        /// </summary>
        private void Current_PositionError(object sender, PositionErrorEventArgs e)
        {
            switch (e.Error)
            {
                case GeolocationError.PositionUnavailable:
                    PositionChanged(new GeoCoords(){IsEnabled = false,  HasPermissions = true});
 
                    break;
                case GeolocationError.Unauthorized:
                    PositionChanged(new GeoCoords() { IsEnabled = false, HasPermissions = false });
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Copies the fix into a GeoCoords marked enabled and permitted, then runs PositionChanged
        /// on a thread-pool thread so a slow override does not hold up the geolocator callback.
        /// </summary>
        private void Current_PositionChanged(object sender, PositionEventArgs e)
        {
            bool retval = MainThread.IsMainThread;
            GeoCoords gpsposition = new GeoCoords()
            {
                Latitude = e.Position.Latitude,
                Longitude = e.Position.Longitude,
                Accuracy = e.Position.Accuracy,
                Timestamp = e.Position.Timestamp,
                HasPermissions = true,
                IsEnabled = true
            };
            System.Threading.ThreadPool.QueueUserWorkItem(async (x) =>
            {
                await PositionChanged(gpsposition);
            });
        }
        #endregion
    }

    /// <summary>
    /// Adds no members; only the type parameter distinguishes it from the non-generic base.
    /// </summary>
    public class BaseViewModel<TParameter> : BaseViewModel
    {
        #region Constructor
        public BaseViewModel()
        {
        }
        #endregion
    }
}
