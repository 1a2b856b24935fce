/*
 * Receives the broadcasts that scheduled alarms fire and turns each into a visible notification
 * through NotificationManagerService.Show, using the shared instance or creating one if none
 * exists yet.
 */
using Android.Content;
using Android.OS;

namespace IxnoTo.EltaNix.Platforms.Android.Services.LocalNotification;

//Local Notification Android Alerts - they use broadcast receivers
[BroadcastReceiver(Enabled = true, Label = "Local Notifications Broadcast Receiver")]
public class AlarmHandler : BroadcastReceiver
{
    public override void OnReceive(Context context, Intent intent)
    {
        if (intent?.Extras != null)
        {
            string title = intent.GetStringExtra(NotificationManagerService.TitleKey);   
            string message = intent.GetStringExtra(NotificationManagerService.MessageKey);
            // A missing id extra yields 0, which Show treats as having no stored record to
            // complete.
            int id = intent.GetIntExtra(NotificationManagerService.IDKey, 0); //Notification was stored in the database on sending
            var manager = NotificationManagerService.Instance ?? new NotificationManagerService();
            manager.Show(title, message, id);
        }
    }
}
