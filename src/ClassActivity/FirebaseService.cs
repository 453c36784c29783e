/*
 * Registered for the token events of Firebase: logs the device's push token, which MainActivity
 * sends with each login.
 */
using Android.App;
using Android.Content;
using Android.Util;
using Firebase.Iid;

namespace Lanrora.ClassActivity
{
    [Service]
    [IntentFilter(new[] { "com.google.firebase.INSTANCE_ID_EVENT" })]
    public class FirebaseService : FirebaseInstanceIdService
    {
        const string TAG = "FirebaseService";

        public override void OnTokenRefresh()
        {
            var refreshedToken = FirebaseInstanceId.Instance.Token;
            Log.Debug(TAG, "Refreshed token: " + refreshedToken);
        }
    }
}
