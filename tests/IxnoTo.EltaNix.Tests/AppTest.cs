using AgencyServer;
using Host;
using IxnoTo.EltaNix.Services.Database;
using Microsoft.AspNetCore.Builder;
using Microsoft.Maui.Devices.Sensors;
using Plugin.Fingerprint;
using Splat;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IxnoTo.EltaNix.Tests
{
    /// <summary>
    /// Starts the agency server's stand-in on the URL of appsettings.json, then the app as the phone's stand-in
    /// does, on a fresh data folder, with the GPS off and no fingerprint reader.
    /// </summary>
    public abstract class AppTest : IDisposable
    {
        /// <summary>
        /// Login uses these three by default; the wrong-password and unknown-user tests vary only
        /// one of them.
        /// </summary>
        protected const string Domain = "ascend";
        protected const string UserName = "jsmith";
        protected const string Password = "Care2024!";

        protected readonly Phone Phone = new Phone();
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own empty data folder.
        /// </summary>
        protected readonly string DataDirectory = Directory.CreateTempSubdirectory("ascend-test-").FullName;
        protected readonly StringWriter ServerLog = new StringWriter();
        protected WebApplication Server;

        protected AppTest()
        {
            // The server starts first so that the app finds it on its first request.
            StartServer();
            Geolocation.Current = null;
            CrossFingerprint.Current = new DeviceFingerprint();
            // Preferences outlive a single test in this process, so a previous test's settings are
            // cleared here.
            Microsoft.Maui.Storage.Preferences.Clear();
            // Every alert is answered yes unless a test changes this.
            Page.AlertAnswer = true;
            Microsoft.Maui.ApplicationModel.Permissions.Answer = Microsoft.Maui.ApplicationModel.PermissionStatus.Granted;
            // The apps of earlier tests still live in this process: their views must not hear this app's messages.
            CommunityToolkit.Mvvm.Messaging.WeakReferenceMessenger.Default.Reset();
            Phone.Start(DataDirectory);
        }

        protected Store Store => ServerApp.StoreOf(Server);

        protected static Shell Shell => Phone.Shell;

        protected static string Route => Shell.CurrentState.Location;

        /// <summary>
        /// This is resolved through Splat, so it is the connection of the app most recently
        /// started.
        /// </summary>
        protected static IDatabaseConnection Database => Splat.Locator.Current.GetService<IDatabaseConnection>();

        /// <summary>
        /// This throws InvalidCastException when the current page's view model is not a T.
        /// </summary>
        protected static T ViewModel<T>() => (T)Phone.ViewModel;

        protected static T Locator<T>() => Splat.Locator.Current.GetService<T>();

        protected string Run(string line) => Phone.Run(line);

        protected void StartServer()
        {
            Server = ServerApp.Create(ServerApp.DefaultUrl, ServerLog);
            Server.StartAsync().GetAwaiter().GetResult();
        }

        protected void StopServer()
        {
            Server.StopAsync().GetAwaiter().GetResult();
            ((IAsyncDisposable)Server).DisposeAsync().AsTask().GetAwaiter().GetResult();
            // Setting this to null lets Dispose skip a second stop after a test has already called
            // StopServer.
            Server = null;
        }

        /// <summary>Logs in on the login page as a user would, and lets the first sync finish.</summary>
        protected string Login(string userName = UserName, string password = Password)
        {
            Run($"set Credentials.DomainName {Domain}");
            Run($"set Credentials.UserName {userName}");
            Run($"set Credentials.Password {password}");
            return Run("tap cmdLogin_Clicked");
        }

        /// <summary>Logs in on a device already assigned to a care giver, so that the login lands on the home page.</summary>
        protected void LoginToHome()
        {
            // An assigned device makes the login skip the device configuration page that a first
            // login shows.
            var device = IxnoTo.EltaNix.Models.DeviceInformationFactory.GetDeviceInformation(Database);
            device.AssignmentType = IxnoTo.EltaNix.Models.DeviceInformation.AssignmentTypes.CareGiver;
            Database.Connection.Update(device);
            Login();
            Assert.Equal("//MainPage", Route);
        }

        /// <summary>Starts an unscheduled visit for a client with one care plan, standing at the client's home.</summary>
        protected IxnoTo.EltaNix.ViewModels.Visits.VisitDetailViewModel StartVisit(int clientUID, string gps, int carePlanUID = 0)
        {
            // The position is set before login so that it is in place when the visit starts.
            Run($"gps {gps}");
            LoginToHome();
            Run("go VisitLaunchPage");
            Run("wait 3");
            Run($"tap SelectClientCommand {SyncID(clientUID)}");
            Run("wait 2");
            // Zero skips choosing a care plan. Pass a plan UID when the client has more than one.
            if (carePlanUID > 0)
            {
                Run($"tap SelectCarePlanCommand {SyncID(carePlanUID)}");
            }
            Assert.Equal("//VisitDetailPage", Route);
            return ViewModel<IxnoTo.EltaNix.ViewModels.Visits.VisitDetailViewModel>();
        }

        /// <summary>The SyncID the seed gives to a record with this UID.</summary>
        protected static Guid SyncID(int uid) => new Guid($"00000000-0000-0000-0000-{uid:x12}");

        public virtual void Dispose()
        {
            // This is null when the test already stopped the server.
            if (Server != null)
            {
                StopServer();
            }
            Database.Dispose();
        }
    }
}
