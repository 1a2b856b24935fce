/*
 * Sets up the app at launch and ties it to its lifecycle. The constructor hooks the
 * unhandled-exception event, initializes the SQLite bindings, builds and registers services with
 * the Splat locator, loads the XAML and sets the shell as the main page. Start, resume and sleep
 * drive session tracking through the SessionManager singleton. An expired session logs the user
 * out through the registered authentication service. Services are registered before
 * InitializeComponent, so they are available when the shell is created.
 */
using IxnoTo.EltaNix.Common.Security;
using IxnoTo.EltaNix.Common.Utilities;
using IxnoTo.EltaNix.Platforms.Android.Services.LocalNotification;
using IxnoTo.EltaNix.Services;
using IxnoTo.EltaNix.Services.Database;
using IxnoTo.EltaNix.ViewModels;
using IxnoTo.EltaNix.ViewModels.Visits;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Microsoft.Maui.ApplicationModel;
using SQLitePCL;
using Splat;
using System.Net.Http;
using System.Runtime.ExceptionServices;

namespace IxnoTo.EltaNix
{
    public partial class App : Application
    {
        public App()
        {
            MauiExceptions.UnhandledException += MauiExceptions_UnhandledException;
            // The SQLite provider is initialized before InitializeDi creates the database
            // connection.
            IntializeSQLite();
            InitializeDi();
            InitializeComponent();
            

            MainPage = new AppShell();
        }

        private void MauiExceptions_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
        }
        private void CurrentDomain_FirstChanceException(object sender, FirstChanceExceptionEventArgs e)
        {
            
        }

        protected override void OnStart()
        {
            base.OnStart();
            AppCenter.Start("android=<APPCENTER_ANDROID_SECRET>;" +
             "ios=<APPCENTER_IOS_SECRET>",
             typeof(Analytics), typeof(Crashes));
            // The returned task is not awaited, and the empty continuation lets OnStart return at
            // once. False marks a fresh start, while the resume path passes true.
            SessionManager.Instance.StartTrackSessionAsync(false)
                         .ContinueWith(_ => { });
            SessionManager.Instance.OnSessionExpired += HandleSessionExpired;
            Application.Current.UserAppTheme = AppTheme.Light;
        }

        private void IntializeSQLite()
        {
            try
            {
                // A failure here is reported through ExceptionHandler and does not stop
                // construction, so launch continues.
                Batteries_V2.Init();
            }
            catch (Exception ex)
            {
                ExceptionHandler.TrackError(ex);   
            }

        }

        protected override void OnResume()
        {
            base.OnResume();
            SessionManager.Instance.StartTrackSessionAsync(true)
                .ContinueWith(_ => { });
        }
      

        protected override void OnSleep()
        {
            base.OnSleep();
            // Tracking ends when the app goes to the background, and OnResume starts it again.
            SessionManager.Instance.EndTrackSession();
        }
        private void InitializeDi()
        {
            var analyticsService = new AnalyticsService();
            // The database, HTTP client and authentication service are created up front. This lets
            // the same instances be shared by the system configuration, the authentication and
            // visit services, and the locator registrations below.
            var database = new LiteDatabaseConnection(analyticsService);
            Common.SystemConfiguration.Initialize(database);
            var httpClient = new JWTHttpClient(new HttpClientHandler());
            var authService = new AuthenticationService(database, httpClient, analyticsService);

            Locator.CurrentMutable.RegisterLazySingleton<IHttpClient>(() => httpClient);
            Locator.CurrentMutable.RegisterLazySingleton<IAnalyticsService>(() => new AnalyticsService());
            Locator.CurrentMutable.RegisterLazySingleton<Services.Routing.IRoutingService>(() => new Services.Routing.ShellRoutingService());
            Locator.CurrentMutable.RegisterLazySingleton<IDatabaseConnection>(() => database);
            Locator.CurrentMutable.RegisterLazySingleton<IAlertService>(() => new AlertService());
            Locator.CurrentMutable.RegisterLazySingleton<IAuthenticationService>(() => authService);
            Locator.CurrentMutable.RegisterLazySingleton<IVisitService>(() => new VisitService(database, authService));
            Locator.CurrentMutable.RegisterLazySingleton<ICacheService>(() => new CacheService());
            Locator.CurrentMutable.RegisterLazySingleton<Services.Location.ILocationService>(() => new Services.Location.LocationService());
            Locator.CurrentMutable.RegisterLazySingleton<IAppVersionAndBuild>(() => new AppVersionAndBuild());
            Locator.CurrentMutable.RegisterLazySingleton<IOrientationHandler>(() => new DeviceOrientationService());
            Locator.CurrentMutable.RegisterLazySingleton<ILocalNotificationManagerService>(() => new NotificationManagerService());


            // Register, unlike RegisterLazySingleton, builds a new view model on each resolution.
            Locator.CurrentMutable.Register(() => new MainPageViewModel());
            Locator.CurrentMutable.Register(() => new VisitDetailViewModel());
        }

        /// <summary>
        /// This handler is async void, so exceptions from LogOut are not returned to the code that
        /// raised the event.
        /// </summary>
        private async void HandleSessionExpired(object sender, EventArgs e)
        {
            var authService = Locator.Current.GetService<IAuthenticationService>();
            await authService.LogOut();
        }
    }
}
