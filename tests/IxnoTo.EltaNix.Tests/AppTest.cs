using Host;
using IxnoTo.EltaNix.Services.Database;
using Microsoft.Maui.Devices.Sensors;
using Plugin.Fingerprint;
using Splat;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IxnoTo.EltaNix.Tests
{
    /// <summary>
    /// Starts the app as the phone's stand-in does, on a fresh data folder, with the GPS off and no fingerprint reader.
    /// </summary>
    public abstract class AppTest : IDisposable
    {
        protected readonly Phone Phone = new Phone();
        protected readonly string DataDirectory = Directory.CreateTempSubdirectory("ascend-test-").FullName;

        protected AppTest()
        {
            Geolocation.Current = null;
            CrossFingerprint.Current = new DeviceFingerprint();
            Microsoft.Maui.Storage.Preferences.Clear();
            Page.AlertAnswer = true;
            Phone.Start(DataDirectory);
        }

        protected static Shell Shell => Phone.Shell;

        protected static string Route => Shell.CurrentState.Location;

        protected static IDatabaseConnection Database => Locator.Current.GetService<IDatabaseConnection>();

        protected string Run(string line) => Phone.Run(line);

        protected static T ViewModel<T>() => (T)Host.Phone.ViewModel;

        public virtual void Dispose()
        {
            Database.Dispose();
        }
    }
}
