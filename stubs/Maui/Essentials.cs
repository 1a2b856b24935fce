// Stand-in for the .NET MAUI Essentials namespaces (ApplicationModel, Devices, Devices.Sensors, Networking,
// Storage, ...). The served Microsoft.Maui.Essentials throws on every call off a device, so these do the work
// plainly: the main thread is the calling thread, preferences live in memory, the data folder is a real folder,
// the location is the one the host or a test set, and launches print one line.
using Microsoft.Maui.Devices;

namespace Microsoft.Maui.ApplicationModel
{
    /// <summary>
    /// The member enums below need no comment here.
    /// </summary>
    public enum AppTheme { Unspecified, Light, Dark }

    public enum PermissionStatus { Unknown, Denied, Disabled, Granted, Restricted, Limited }

    public enum BrowserLaunchMode { SystemPreferred, External }

    public enum BrowserTitleMode { Default, Show, Hide }

    public class BrowserLaunchOptions
    {
        public BrowserLaunchMode LaunchMode { get; set; }
        public BrowserTitleMode TitleMode { get; set; }
    }

    public static class MainThread
    {
        /// <summary>
        /// Always true in this stub, unlike MAUI, which reports whether the caller is on the UI
        /// thread.
        /// </summary>
        public static bool IsMainThread => true;

        /// <summary>
        /// Runs the action at once on the calling thread, unlike MAUI, which queues it to the UI
        /// thread when called from another thread.
        /// </summary>
        public static void BeginInvokeOnMainThread(Action action) => action();

        /// <summary>
        /// Runs the action at once on the calling thread, so the task is already finished when
        /// returned; MAUI dispatches to the UI thread when called from another thread.
        /// </summary>
        public static Task InvokeOnMainThreadAsync(Action action)
        {
            try
            {
                action();
                return Task.CompletedTask;
            }
            catch (Exception ex)
            {
                return Task.FromException(ex);
            }
        }

        public static Task<T> InvokeOnMainThreadAsync<T>(Func<T> func)
        {
            try
            {
                return Task.FromResult(func());
            }
            catch (Exception ex)
            {
                return Task.FromException<T>(ex);
            }
        }

        public static Task InvokeOnMainThreadAsync(Func<Task> funcTask) => funcTask();

        public static Task<T> InvokeOnMainThreadAsync<T>(Func<Task<T>> funcTask) => funcTask();
    }

    public static class Launcher
    {
        /// <summary>Like the device's launcher, fails the returned task when the text is no absolute URI.</summary>
        public static Task<bool> OpenAsync(string uri)
        {
            if (!Uri.TryCreate(uri, UriKind.Absolute, out _))
            {
                return Task.FromException<bool>(new UriFormatException($"Invalid URI: {uri}"));
            }
            Device.Show("launch", uri);
            return Task.FromResult(true);
        }
    }

    public static class AppInfo
    {
        public static void ShowSettingsUI() => Device.Show("settings", "the app's settings");
    }

    public static class Browser
    {
        /// <summary>
        /// The launch mode is ignored, and the call always reports success after printing one line,
        /// unlike MAUI, which opens a browser.
        /// </summary>
        public static Task<bool> OpenAsync(string uri, BrowserLaunchMode launchMode)
        {
            Device.Show("browser", uri);
            return Task.FromResult(true);
        }
    }

    public interface IVersionTracking
    {
        string CurrentVersion { get; }
        string CurrentBuild { get; }
    }

    public static class VersionTracking
    {
        private class Tracking : IVersionTracking
        {
            /// <summary>
            /// Fixed version "1.0" and build "1" in this stub, unlike MAUI, which reads them from
            /// the installed app.
            /// </summary>
            public string CurrentVersion => "1.0";
            public string CurrentBuild => "1";
        }

        public static IVersionTracking Default { get; } = new Tracking();
    }

    public static partial class Permissions
    {
        /// <summary>Answer the user gives to every permission prompt (granted unless a test says otherwise).</summary>
        public static PermissionStatus Answer { get; set; } = PermissionStatus.Granted;

        /// <summary>
        /// No prompt is shown in this stub: every permission check and request returns Answer at
        /// once, unlike MAUI, which asks the user.
        /// </summary>
        public static Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : BasePermission, new()
            => new TPermission().RequestAsync();

        public abstract class BasePermission
        {
            public abstract Task<PermissionStatus> CheckStatusAsync();
            public abstract Task<PermissionStatus> RequestAsync();
        }

        public class BasePlatformPermission : BasePermission
        {
            public virtual (string androidPermission, bool isRuntime)[] RequiredPermissions => Array.Empty<(string, bool)>();

            public override Task<PermissionStatus> CheckStatusAsync() => Task.FromResult(Answer);

            public override Task<PermissionStatus> RequestAsync() => Task.FromResult(Answer);
        }

        public class LocationWhenInUse : BasePlatformPermission
        {
        }
    }

    public interface IActivityStateManager
    {
        global::Android.App.Activity GetCurrentActivity();
    }

    public static class ActivityStateManager
    {
        private class Manager : IActivityStateManager
        {
            public global::Android.App.Activity GetCurrentActivity() => Platform.CurrentActivity;
        }

        public static IActivityStateManager Default { get; } = new Manager();
    }

    public static class Platform
    {
        public static global::Android.Content.Context AppContext => global::Android.App.Application.Context;
        public static global::Android.App.Activity CurrentActivity { get; set; } = new global::Android.App.Activity();
    }
}

namespace Microsoft.Maui.ApplicationModel.Communication
{
    public interface IPhoneDialer
    {
        bool IsSupported { get; }
        void Open(string number);
    }

    public static class PhoneDialer
    {
        private class Dialer : IPhoneDialer
        {
            public bool IsSupported => true;
            public void Open(string number) => Device.Show("dial", number);
        }

        public static IPhoneDialer Default { get; } = new Dialer();
    }
}

// Namespaces of the MAUI implicit usings from which the app calls nothing; each holds one placeholder.
namespace Microsoft.Maui.ApplicationModel.DataTransfer { internal static class Placeholder { } }
namespace Microsoft.Maui.Accessibility { internal static class Placeholder { } }
namespace Microsoft.Maui.Authentication { internal static class Placeholder { } }
namespace Microsoft.Maui.Media { internal static class Placeholder { } }

namespace Microsoft.Maui.Devices
{
    public enum DeviceType { Unknown, Physical, Virtual }

    public readonly struct DevicePlatform : IEquatable<DevicePlatform>
    {
        private readonly string _Name;
        private DevicePlatform(string name) => _Name = name;
        public static DevicePlatform Android { get; } = new DevicePlatform("Android");
        public static DevicePlatform iOS { get; } = new DevicePlatform("iOS");
        public bool Equals(DevicePlatform other) => _Name == other._Name;
        public override bool Equals(object obj) => obj is DevicePlatform p && Equals(p);
        public override int GetHashCode() => _Name?.GetHashCode() ?? 0;
        public override string ToString() => _Name;
        public static bool operator ==(DevicePlatform left, DevicePlatform right) => left.Equals(right);
        public static bool operator !=(DevicePlatform left, DevicePlatform right) => !left.Equals(right);
    }

    public readonly struct DeviceIdiom
    {
        private readonly string _Name;
        private DeviceIdiom(string name) => _Name = name;
        public static DeviceIdiom Phone { get; } = new DeviceIdiom("Phone");
        public override string ToString() => _Name;
    }

    public interface IDeviceInfo
    {
        DevicePlatform Platform { get; }
    }

    public static class DeviceInfo
    {
        private class Info : IDeviceInfo
        {
            /// <summary>
            /// Android is fixed here; MAUI reports the platform the app actually runs on.
            /// </summary>
            public DevicePlatform Platform => DevicePlatform.Android;
        }

        public static IDeviceInfo Current { get; } = new Info();
        public static DevicePlatform Platform => DevicePlatform.Android;
        public static DeviceIdiom Idiom => DeviceIdiom.Phone;
        public static DeviceType DeviceType => DeviceType.Virtual;
        public static string Manufacturer => "Host";
        public static string Model => "Host";
        public static string Name => Environment.MachineName;
        /// <summary>
        /// Fixed in this stub, unlike MAUI, which reads the device's OS version.
        /// </summary>
        public static string VersionString => "14";
    }
}

namespace Microsoft.Maui.Devices.Sensors
{
    public enum DistanceUnits { Kilometers, Miles }

    public enum GeolocationAccuracy { Default, Lowest, Low, Medium, High, Best }

    public class Location
    {
        public Location()
        {
        }

        public Location(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
            Timestamp = DateTimeOffset.UtcNow;
        }

        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double? Accuracy { get; set; }
        public DateTimeOffset Timestamp { get; set; }

        /// <summary>Great-circle distance between two points.</summary>
        public static double CalculateDistance(Location locationStart, Location locationEnd, DistanceUnits units)
        {
            const double EarthRadiusKm = 6371.0;
            double ToRadians(double degrees) => degrees * Math.PI / 180.0;
            var dLat = ToRadians(locationEnd.Latitude - locationStart.Latitude);
            var dLon = ToRadians(locationEnd.Longitude - locationStart.Longitude);
            var a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2)
                + Math.Cos(ToRadians(locationStart.Latitude)) * Math.Cos(ToRadians(locationEnd.Latitude)) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
            var km = EarthRadiusKm * 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
            return units == DistanceUnits.Miles ? km / 1.609344 : km;
        }

        public override string ToString() => $"{Latitude}, {Longitude}";
    }

    public class GeolocationRequest
    {
        public GeolocationRequest(GeolocationAccuracy accuracy, TimeSpan timeout)
        {
            DesiredAccuracy = accuracy;
            Timeout = timeout;
        }

        public GeolocationAccuracy DesiredAccuracy { get; set; }
        public TimeSpan Timeout { get; set; }
    }

    public class FeatureNotEnabledException : InvalidOperationException
    {
        public FeatureNotEnabledException(string message) : base(message)
        {
        }
    }

    public interface IGeolocation
    {
        Task<Location> GetLocationAsync(GeolocationRequest request, CancellationToken cancelToken);
    }

    public static class Geolocation
    {
        private class Gps : IGeolocation
        {
            /// <summary>
            /// Accuracy, timeout and cancellation token are ignored in this stub; MAUI uses them
            /// for its fix. An unset Accuracy becomes 5.
            /// </summary>
            public Task<Location> GetLocationAsync(GeolocationRequest request, CancellationToken cancelToken)
            {
                var current = Current;
                if (current == null)
                {
                    throw new FeatureNotEnabledException("Location services are not enabled on this device.");
                }
                return Task.FromResult(new Location(current.Latitude, current.Longitude) { Accuracy = current.Accuracy ?? 5, Timestamp = DateTimeOffset.UtcNow });
            }
        }

        /// <summary>The device's position as the host or a test set it; null is a device with GPS off.</summary>
        public static Location Current { get; set; }

        public static IGeolocation Default { get; } = new Gps();
    }
}

namespace Microsoft.Maui.Networking
{
    public enum NetworkAccess { Unknown, None, Local, ConstrainedInternet, Internet }

    public static class Connectivity
    {
        /// <summary>
        /// Always Internet in this stub, unlike MAUI, which reports the device's current
        /// connection.
        /// </summary>
        public static NetworkAccess NetworkAccess => NetworkAccess.Internet;
    }
}

namespace Microsoft.Maui.Storage
{
    /// <summary>
    /// Values live only in memory for this process and any type is stored, unlike MAUI, which
    /// persists them on the device.
    /// </summary>
    public static class Preferences
    {
        private static readonly Dictionary<string, object> _Values = new Dictionary<string, object>();

        public static T Get<T>(string key, T defaultValue)
        {
            lock (_Values)
            {
                return _Values.TryGetValue(key, out var value) && value is T typed ? typed : defaultValue;
            }
        }

        public static void Set<T>(string key, T value)
        {
            lock (_Values)
            {
                _Values[key] = value;
            }
        }

        public static void Clear()
        {
            lock (_Values)
            {
                _Values.Clear();
            }
        }
    }

    public static class FileSystem
    {
        private static string _AppDataDirectory;

        /// <summary>The app's data folder: ASCEND_DATA_DIR, else a folder in the user's local data; a test may point it elsewhere.</summary>
        public static string AppDataDirectory
        {
            get
            {
                var dir = _AppDataDirectory
                    ?? Environment.GetEnvironmentVariable("ASCEND_DATA_DIR")
                    ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "IxnoTo.EltaNix");
                Directory.CreateDirectory(dir);
                return dir;
            }
            // A setter exists only in this stub; in MAUI the folder is read-only and set by the
            // platform.
            set => _AppDataDirectory = value;
        }
    }
}
