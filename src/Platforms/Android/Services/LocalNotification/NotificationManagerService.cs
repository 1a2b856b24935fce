/*
 * Posts Android local notifications, either at once or at a later time through AlarmManager. A
 * scheduled notification is first stored as a NotificationRecord, and its ID becomes both the
 * PendingIntent request code and an intent extra. When the alarm fires, AlarmHandler calls Show
 * with that ID to post the notification and complete the record, and CancelPendingNotification can
 * rebuild the same PendingIntent from the record. Tapping a notification opens MainActivity with
 * the title and message as extras, and the static Instance lets the receiver reuse the first
 * constructed service.
 */
using Android.Content;
using Android.OS;
using IxnoTo.EltaNix.Models;
using IxnoTo.EltaNix.Services;
using IxnoTo.EltaNix.Services.LocalNotification;
using IxnoTo.EltaNix.ViewModels;
using AndroidX.Core.App;
using Microsoft.Maui.ApplicationModel;
using Android.Views;
using Android.App;

namespace IxnoTo.EltaNix.Platforms.Android.Services.LocalNotification;

public class NotificationManagerService: ILocalNotificationManagerService
{
    public event EventHandler? NotificationReceived;

    /// <summary>
    /// Channel that every notification is posted to; from API 26 one must exist before posting.
    /// </summary>
    const string channelId = "default";
    const string channelName = "Default";
    const string channelDescription = "The default channel for notifications.";

    public const string TitleKey = "title";
    public const string MessageKey = "message";
    public const string IDKey = "id";

    bool channelInitialized = false;
    /// <summary>
    /// Incremented per posted notification so each gets its own system id and none replaces an
    /// earlier one.
    /// </summary>
    int messageId = 0;
    /// <summary>
    /// Incremented per Show call so each notification's tap intent gets its own request code; with
    /// a shared code, UpdateCurrent would overwrite the extras of earlier notifications' intents.
    /// </summary>
    int pendingIntentId = 0;

    public static NotificationManagerService? Instance { get; private set; }
    NotificationManagerCompat compatManager;

    public NotificationManagerService()
    {
        // Only the first instance creates the channel, obtains compatManager and becomes Instance;
        // later instances skip all three.
        if (Instance == null)
        {
            CreateNotificationChannel();
            compatManager = NotificationManagerCompat.From(Microsoft.Maui.ApplicationModel.Platform.AppContext);
            Instance = this;
        }
    }

    public void SendNotification(string title, string message)
    {
        SendNotificationInternal(title, message);
    }
    public void ScheduleNotification(string title, string message, DateTime notifyTime)
    {
        SendNotificationInternal(title, message, notifyTime);
    }

    public void ScheduleNotificationForVisit(string title, string message, DateTime notifyTime, Guid visitId)
    {
        SendNotificationInternal(title, message, notifyTime, visitId);
    }

    /// <summary>
    /// Scheduled and immediate sends share this path: a null notifyTime posts at once, while a
    /// value stores a record and arms an alarm.
    /// </summary>
    async void SendNotificationInternal(string title, string message, DateTime? notifyTime = null, Guid? visitId = null)
    {
        var alarmManager = Microsoft.Maui.ApplicationModel.Platform.AppContext.GetSystemService(Context.AlarmService) as AlarmManager;

        // Below API 31 exact alarms need no permission, so this is true there.
        bool canScheduleAlarms = !OperatingSystem.IsAndroidVersionAtLeast(31) || alarmManager.CanScheduleExactAlarms();
        bool hasNotificationPermission = await Permissions.RequestAsync<NotificationPermission>() == PermissionStatus.Granted;

        // Cant schedule or show notification right now
        if (!canScheduleAlarms && !hasNotificationPermission)
        {
            // The send is dropped only when both are missing. With either one it continues, and
            // the alarm falls back to inexact Set when exact scheduling is not allowed.
            return;
        }

        if (!channelInitialized)
        {
            CreateNotificationChannel();
        }

        if (notifyTime != null)
        {
            NotificationRecord notification = new()
            {
                ScheduledTime = notifyTime.Value,
                Title = title,
                Message = message,
                VisitId = visitId,
                MessageType = NotificationMessageType.ClockOutReminder
            };
            // Inserted before notification.ID is read for the intent extra and the request code.
            NotificationRecordFactory.Insert(notification);

            Intent intent = new(Microsoft.Maui.ApplicationModel.Platform.AppContext, typeof(AlarmHandler));
            intent.PutExtra(TitleKey, title);
            intent.PutExtra(MessageKey, message);
            intent.PutExtra(IDKey, notification.ID);
            intent.SetFlags(ActivityFlags.ClearTop | ActivityFlags.SingleTop);

            // API 31 and later require an explicit mutability flag. CancelCurrent replaces any
            // earlier PendingIntent with the same request code, so rescheduling a record's ID
            // supersedes the old alarm intent.
            PendingIntentFlags flags = (int)Build.VERSION.SdkInt >= 31 ? PendingIntentFlags.Immutable | PendingIntentFlags.CancelCurrent : PendingIntentFlags.CancelCurrent;
            PendingIntent pendingIntent = PendingIntent.GetBroadcast(Microsoft.Maui.ApplicationModel.Platform.AppContext, notification.ID, intent, (PendingIntentFlags)flags);
            long notifyTimeMs = GetNotifyTime(notifyTime.Value);

            if (canScheduleAlarms) // Use Setexact if permission granted
            {
                // RtcWakeup takes wall-clock milliseconds since the Unix epoch and wakes the
                // device when the alarm fires.
                alarmManager.SetExact(AlarmType.RtcWakeup, notifyTimeMs, pendingIntent);
            }
            else
            {
                // Inexact fallback: the system may deliver this alarm later than notifyTimeMs.
                alarmManager.Set(AlarmType.RtcWakeup, notifyTimeMs, pendingIntent);
            }
        }
        else
        {
            // Immediate sends pass no id, so no record is completed.
            Show(title, message);
        }
    }

    public void ReceiveNotification(string title, string message)
    {
        var args = new NotificationEventArgs
        {
            Title = title,
            Message = message,
        };
        NotificationReceived?.Invoke(null, args);
    }

    public void Show(string title, string message, int id = 0)
    {
        // Tapping opens MainActivity; ClearTop with SingleTop brings an existing instance forward
        // instead of stacking a new one.
        Intent intent = new Intent(Microsoft.Maui.ApplicationModel.Platform.AppContext, typeof(MainActivity));
        intent.PutExtra(TitleKey, title);
        intent.PutExtra(MessageKey, message);
        intent.SetFlags(ActivityFlags.ClearTop | ActivityFlags.SingleTop);

        PendingIntentFlags flags = (int)Build.VERSION.SdkInt >= 31 ? PendingIntentFlags.Immutable | PendingIntentFlags.UpdateCurrent : PendingIntentFlags.UpdateCurrent;
        PendingIntent pendingIntent = PendingIntent.GetActivity(Microsoft.Maui.ApplicationModel.Platform.AppContext, pendingIntentId++, intent, flags);

        var notification = new NotificationCompat.Builder(Microsoft.Maui.ApplicationModel.Platform.AppContext, channelId)
            .SetContentIntent(pendingIntent)
            .SetContentTitle(title)
            .SetContentText(message)
            .SetSmallIcon(Resource.Drawable.notification_icon)
            .Build();

        compatManager.Notify(messageId++, notification);

        if (id > 0)
        {
            // Completes any notification that may have been in the DB
            NotificationRecordFactory.CompleteNotification(id);
        }
    }

    void CreateNotificationChannel()
    {
        // Notification channels exist only from API 26; below that nothing is created and
        // channelInitialized stays false, so each send calls this again.
        if ((int)Build.VERSION.SdkInt >= 26)
        {
            var channelNameJava = new Java.Lang.String(channelName);
            var channel = new NotificationChannel(channelId, channelNameJava, NotificationImportance.Default)
            {
                Description = channelDescription
            };

            var manager = (NotificationManager)Microsoft.Maui.ApplicationModel.Platform.AppContext.GetSystemService(Context.NotificationService);
            manager.CreateNotificationChannel(channel);
            channelInitialized = true;
        }
    }

    long GetNotifyTime(DateTime notifyTime)
    {
        // ConvertTimeToUtc treats Local and Unspecified kinds as local time and leaves Utc values
        // unchanged.
        DateTime utcTime = TimeZoneInfo.ConvertTimeToUtc(notifyTime);
        // Seconds from DateTime.MinValue to the Unix epoch, 62135596800. Subtracting them rebases
        // the UTC time on the epoch, and ticks divided by TicksPerMillisecond give milliseconds,
        // so one second past the epoch yields 1000.
        double epochDiff = (new DateTime(1970, 1, 1) - DateTime.MinValue).TotalSeconds;
        long utcAlarmTimeInMillis = utcTime.AddSeconds(-epochDiff).Ticks / TimeSpan.TicksPerMillisecond;
        return utcAlarmTimeInMillis;
    }
    
    public void CancelPendingNotification(IxnoTo.EltaNix.Models.NotificationRecord notification)
    {
        // Cancel pending notification if there is one
        Intent intent = new Intent(Microsoft.Maui.ApplicationModel.Platform.AppContext, typeof(AlarmHandler));
        // PendingIntent matching ignores extras, so an intent with the same AlarmHandler target
        // and the record's ID as request code refers to the one scheduled for that record.
        PendingIntentFlags flags = (int)Build.VERSION.SdkInt >= 31 ? PendingIntentFlags.Immutable | PendingIntentFlags.CancelCurrent : PendingIntentFlags.CancelCurrent;
        PendingIntent pendingIntent = PendingIntent.GetBroadcast(Microsoft.Maui.ApplicationModel.Platform.AppContext, notification.ID, intent, (PendingIntentFlags)flags);
        if (pendingIntent != null)
        {
            var alarmManager = Microsoft.Maui.ApplicationModel.Platform.AppContext.GetSystemService(Context.AlarmService) as AlarmManager;
            alarmManager.Cancel(pendingIntent);
        }

        // Delete the record
        IxnoTo.EltaNix.Models.NotificationRecordFactory.Delete(notification);
    }
    
    /// <summary>
    /// Asks for notification permission first. Then, on API 31 and later when exact alarms are not
    /// allowed, it offers a dialog whose confirm button opens this app's exact-alarm settings page.
    /// </summary>
    public async Task RequestPermission (BaseViewModel viewModel)
    {
        AlarmManager alarmManager = AlarmManager.FromContext(Microsoft.Maui.ApplicationModel.Platform.AppContext);

        await Permissions.RequestAsync<NotificationPermission>();

        if (OperatingSystem.IsAndroidVersionAtLeast(31) && !alarmManager.CanScheduleExactAlarms())
        {
            viewModel.ShowMessage("Please enable alarms and reminders in system settings in order to receive timely clock out reminders.", "Alarms and Reminders", "Open Settings", "Cancel", async (bool retval) =>
            {
                if (retval)
                {
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        // The "package:" URI points the settings screen at this app's own entry.
                        global::Android.Net.Uri alarmEnableUri = global::Android.Net.Uri.Parse("package:" + global::Android.App.Application.Context.ApplicationInfo.PackageName);

                        Intent alarmEnableIntent = new Intent(global::Android.Provider.Settings.ActionRequestScheduleExactAlarm, alarmEnableUri);
                        Microsoft.Maui.ApplicationModel.Platform.CurrentActivity.StartActivity(alarmEnableIntent);
                    });
                }
            });
        }
    }
}

/// <summary>
/// POST_NOTIFICATIONS is a runtime permission only from API 33; on earlier versions the list is
/// empty.
/// </summary>
public class NotificationPermission : Permissions.BasePlatformPermission
{
    public override (string androidPermission, bool isRuntime)[] RequiredPermissions
    {
        get
        {
            var result = new List<(string androidPermission, bool isRuntime)>();

            if (OperatingSystem.IsAndroidVersionAtLeast(33))
                result.Add((global::Android.Manifest.Permission.PostNotifications, true));

            return result.ToArray();
        }
    }
}
