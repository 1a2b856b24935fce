// Stand-in for .NET for Android and AndroidX, with only what the app's Android code calls.
// The system services do their work in-process: AlarmManager really fires the receiver named in the
// intent when its time comes, and a notification prints one line, as the phone would show it.
using Android.App;
using Android.Content;
using Android.OS;

namespace Java.Lang
{
    public class Object : IDisposable
    {
        /// <summary>
        /// Does nothing here; the real Java.Lang.Object.Dispose releases the handle to its Java
        /// peer.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public interface ICharSequence
    {
    }

    public sealed class String : Object, ICharSequence
    {
        private readonly string _Value;
        public String(string s) => _Value = s;
        public override string ToString() => _Value;
    }
}

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string PostNotifications = "android.permission.POST_NOTIFICATIONS";
        }
    }
}

namespace Android.Runtime
{
    public enum JniHandleOwnership { DoNotTransfer, TransferLocalRef, TransferGlobalRef }

    public class RaiseThrowableEventArgs : EventArgs
    {
        public RaiseThrowableEventArgs(Exception exception) => Exception = exception;
        public Exception Exception { get; }
    }

    public static class AndroidEnvironment
    {
        public static event EventHandler<RaiseThrowableEventArgs> UnhandledExceptionRaiser;
    }

    public static class Extensions
    {
        public static TResult JavaCast<TResult>(this Java.Lang.Object instance) where TResult : class => instance as TResult;
    }
}

namespace Android.OS
{
    public enum BuildVersionCodes { UpsideDownCake = 34 }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>
            /// Always 34 here, whatever the device; the real property reports the API level of the
            /// device running the app.
            /// </summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.UpsideDownCake;
        }
    }

    public class Bundle
    {
        internal readonly Dictionary<string, object> Values = new Dictionary<string, object>();
    }
}

namespace Android.Net
{
    public class Uri
    {
        private readonly string _Value;
        private Uri(string value) => _Value = value;
        public static Uri Parse(string uriString) => new Uri(uriString);
        public override string ToString() => _Value;
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public const string ActionRequestScheduleExactAlarm = "android.settings.REQUEST_SCHEDULE_EXACT_ALARM";
    }
}

namespace Android.Views
{
    public enum SurfaceOrientation { Rotation0, Rotation90, Rotation180, Rotation270 }

    public class Display
    {
        public SurfaceOrientation Rotation { get; set; }
    }

    public interface IWindowManager
    {
        Display DefaultDisplay { get; }
    }

    internal class WindowManager : Java.Lang.Object, IWindowManager
    {
        public Display DefaultDisplay { get; } = new Display();
    }
}

namespace Android.Content.PM
{
    public enum ScreenOrientation { Unspecified = -1, Landscape = 0, Portrait = 1 }

    [Flags]
    public enum ConfigChanges { Orientation = 128, ScreenSize = 1024, UiMode = 512, ScreenLayout = 256, SmallestScreenSize = 2048, Density = 4096 }

    public enum LaunchMode { Standard, SingleTop }

    public class ApplicationInfo
    {
        public string PackageName { get; set; }
    }
}

namespace Android.Content
{
    [Flags]
    public enum ActivityFlags { ClearTop = 0x4000000, SingleTop = 0x20000000 }

    public class Context : Java.Lang.Object
    {
        public const string AlarmService = "alarm";
        public const string NotificationService = "notification";
        public const string WindowService = "window";

        private readonly Dictionary<string, Java.Lang.Object> _Services = new Dictionary<string, Java.Lang.Object>();

        public virtual Android.Content.PM.ApplicationInfo ApplicationInfo { get; } = new Android.Content.PM.ApplicationInfo { PackageName = "com.ixnoto.ascend" };

        public Java.Lang.Object GetSystemService(string name)
        {
            lock (_Services)
            {
                if (!_Services.TryGetValue(name, out var service))
                {
                    service = name switch
                    {
                        AlarmService => new AlarmManager(this),
                        NotificationService => new NotificationManager(),
                        WindowService => new Android.Views.WindowManager(),
                        _ => null
                    };
                    _Services[name] = service;
                }
                return service;
            }
        }
    }

    public class Intent
    {
        public Intent(Context packageContext, Type type)
        {
            // The context is ignored here; the real constructor takes its package together with
            // the class to name the target component.
            Component = type;
        }

        public Intent(string action, Android.Net.Uri uri)
        {
            Action = action;
            Data = uri;
        }

        public Type Component { get; }
        public string Action { get; }
        public Android.Net.Uri Data { get; }
        public ActivityFlags Flags { get; private set; }
        public Bundle Extras { get; private set; }

        public Intent PutExtra(string name, string value) => Put(name, value);
        public Intent PutExtra(string name, int value) => Put(name, value);

        private Intent Put(string name, object value)
        {
            Extras ??= new Bundle();
            Extras.Values[name] = value;
            return this;
        }

        public string GetStringExtra(string name) => Extras != null && Extras.Values.TryGetValue(name, out var v) ? v as string : null;
        public int GetIntExtra(string name, int defaultValue) => Extras != null && Extras.Values.TryGetValue(name, out var v) && v is int i ? i : defaultValue;

        public Intent SetFlags(ActivityFlags flags)
        {
            Flags = flags;
            return this;
        }

        public override string ToString() => Action != null ? $"{Action} {Data}" : Component?.Name;
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BroadcastReceiverAttribute : Attribute
    {
        public bool Enabled { get; set; }
        public string Label { get; set; }
    }
}

namespace Android.App
{
    public enum AlarmType { RtcWakeup = 0 }

    [Flags]
    public enum PendingIntentFlags { CancelCurrent = 0x10000000, UpdateCurrent = 0x8000000, Immutable = 0x4000000 }

    public enum NotificationImportance { Default = 3 }

    public class Application : Context
    {
        public static Context Context { get; } = new Application();
    }

    public class Activity : Context
    {
        public Android.Content.PM.ScreenOrientation RequestedOrientation { get; set; }

        public void StartActivity(Intent intent) => Microsoft.Maui.Device.Show("activity", intent.ToString());
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public Android.Content.PM.LaunchMode LaunchMode { get; set; }
        public Android.Content.PM.ConfigChanges ConfigurationChanges { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApplicationAttribute : Attribute
    {
    }

    public sealed class PendingIntent
    {
        private PendingIntent(Context context, int requestCode, Intent intent, bool broadcast)
        {
            Context = context;
            RequestCode = requestCode;
            Intent = intent;
            IsBroadcast = broadcast;
        }

        internal Context Context { get; }
        internal int RequestCode { get; }
        internal Intent Intent { get; }
        internal bool IsBroadcast { get; }

        /// <summary>Two pending intents are the same when they have the same kind, request code and target.</summary>
        internal bool Matches(PendingIntent other) => other.IsBroadcast == IsBroadcast && other.RequestCode == RequestCode && other.Intent.Component == Intent.Component;

        /// <summary>
        /// Flags are ignored here, so UpdateCurrent does not replace a matching intent's extras and
        /// CancelCurrent cancels nothing, unlike Android. Matching also ignores the intent's action
        /// and data, which Android compares.
        /// </summary>
        public static PendingIntent GetBroadcast(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent(context, requestCode, intent, true);
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent(context, requestCode, intent, false);
    }

    /// <summary>Fires the broadcast receiver of each pending intent when its time comes.</summary>
    public class AlarmManager : Java.Lang.Object
    {
        private readonly List<(PendingIntent Operation, Timer Timer)> _Alarms = new List<(PendingIntent, Timer)>();

        internal AlarmManager(Context context)
        {
        }

        public static AlarmManager FromContext(Context context) => (AlarmManager)context.GetSystemService(Context.AlarmService);

        /// <summary>
        /// Always true here; on Android 12 and later it reports whether the app currently holds the
        /// exact-alarm permission, which the user can revoke.
        /// </summary>
        public bool CanScheduleExactAlarms() => true;

        /// <summary>
        /// Set fires exactly on time here; on Android, for apps targeting API 19 or higher, Set is
        /// inexact and the system may delay it.
        /// </summary>
        public void Set(AlarmType type, long triggerAtMillis, PendingIntent operation) => SetExact(type, triggerAtMillis, operation);

        public void SetExact(AlarmType type, long triggerAtMillis, PendingIntent operation)
        {
            Cancel(operation);
            var due = DateTimeOffset.FromUnixTimeMilliseconds(triggerAtMillis) - DateTimeOffset.UtcNow;
            Timer timer = null;
            // Alarms are in-process timers here that end with the process, and the alarm type is
            // ignored. Android keeps alarms outside the app, and RtcWakeup wakes the device.
            timer = new Timer(_ => Fire(operation, timer), null, due < TimeSpan.Zero ? TimeSpan.Zero : due, Timeout.InfiniteTimeSpan);
            lock (_Alarms)
            {
                _Alarms.Add((operation, timer));
            }
        }

        public void Cancel(PendingIntent operation)
        {
            lock (_Alarms)
            {
                foreach (var alarm in _Alarms.Where(a => a.Operation.Matches(operation)).ToList())
                {
                    alarm.Timer.Dispose();
                    _Alarms.Remove(alarm);
                }
            }
        }

        private void Fire(PendingIntent operation, Timer timer)
        {
            lock (_Alarms)
            {
                if (_Alarms.RemoveAll(a => a.Timer == timer) == 0)
                {
                    return;
                }
            }
            timer.Dispose();
            if (operation.IsBroadcast && Activator.CreateInstance(operation.Intent.Component) is BroadcastReceiver receiver)
            {
                receiver.OnReceive(operation.Context, operation.Intent);
            }
        }
    }

    public class Notification
    {
        internal string Title { get; set; }
        internal string Text { get; set; }
    }

    public class NotificationChannel
    {
        public NotificationChannel(string id, Java.Lang.ICharSequence name, NotificationImportance importance)
        {
            Id = id;
        }

        public string Id { get; }
        public string Description { get; set; }
    }

    public class NotificationManager : Java.Lang.Object
    {
        /// <summary>
        /// Does nothing here; the real method registers the channel, which notifications need on
        /// Android 8 and later.
        /// </summary>
        public void CreateNotificationChannel(NotificationChannel channel)
        {
        }
    }
}

namespace AndroidX.Core.App
{
    public class NotificationCompat
    {
        public class Builder
        {
            private readonly Notification _Notification = new Notification();

            public Builder(Context context, string channelId)
            {
            }

            public Builder SetContentIntent(PendingIntent intent) => this;
            public Builder SetSmallIcon(int icon) => this;

            public Builder SetContentTitle(string title)
            {
                _Notification.Title = title;
                return this;
            }

            public Builder SetContentText(string text)
            {
                _Notification.Text = text;
                return this;
            }

            public Notification Build() => _Notification;
        }
    }

    public class NotificationManagerCompat
    {
        public static NotificationManagerCompat From(Context context) => new NotificationManagerCompat();

        /// <summary>
        /// The id is ignored, so a second Notify with the same id shows another line; on Android it
        /// replaces the notification already shown.
        /// </summary>
        public void Notify(int id, Notification notification) => Microsoft.Maui.Device.Show("notification", $"{notification.Title}: {notification.Text}");
    }
}
