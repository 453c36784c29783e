/*
 * Receives the push messages: each one becomes a notification whose tap opens the login screen with
 * the message's data as the "pushData" Bundle, so that auto-login opens the pushed page.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Firebase.Messaging;

namespace Lanrora.ClassActivity
{
    [Service]
    [IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
    public class FirebaseMensagemService : FirebaseMessagingService
    {
        public override void OnMessageReceived(RemoteMessage message)
        {
            var pushData = new Bundle();
            foreach (var dado in message.Data) pushData.PutString(dado.Key, dado.Value);
            var intent = new Intent(this, typeof(MainActivity));
            intent.PutExtra("pushData", pushData);
            var pendingIntent = PendingIntent.GetActivity(this, 0, intent, PendingIntentFlags.OneShot);

            var notificacao = new Notification.Builder(this)
                .SetSmallIcon(Resource.Drawable.Icon)
                .SetContentTitle(pushData.GetString("titulo"))
                .SetContentText(pushData.GetString("mensagem"))
                .SetAutoCancel(true)
                .SetContentIntent(pendingIntent)
                .Build();
            var notificationManager = (NotificationManager)GetSystemService(NotificationService);
            notificationManager.Notify(0, notificacao);
        }
    }
}
