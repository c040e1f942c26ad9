/*
 * Receives a broadcast, reads a title and message from its extras, and shows them through the
 * shared notification manager, or through a new one when no shared instance exists.
 */
using Android.Content;
using Android.OS;

namespace LanroLin.Droid
{
    [BroadcastReceiver(Label = "Local Notifications Broadcast Receiver" ,Enabled = true)]
    public class AlarmHandler : BroadcastReceiver
    {
        public override void OnReceive(Context context, Intent intent)
        {
            // Intents without extras are ignored; a missing key gives a null string.
            if (intent?.Extras != null)
            {
                string title = intent.GetStringExtra(AndroidNotificationManager.TitleKey);
                string message = intent.GetStringExtra(AndroidNotificationManager.MessageKey);

                AndroidNotificationManager manager = AndroidNotificationManager.Instance ?? new AndroidNotificationManager();
                manager.Show(title, message);
            }
        }
    }
}
