/*
 * Stand-in for the Android host: Play services are present; FirebaseApp.InitializeApp gives the
 * device a generated token; the Launcher's push command hands a message to the app's
 * FirebaseMessagingService (see Device.Push).
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;

namespace Android.Gms.Common
{
    public class ConnectionResult { public const int Success = 0; }

    public class GoogleApiAvailability
    {
        public static GoogleApiAvailability Instance { get; } = new GoogleApiAvailability();
        /// <summary>
        /// Success is reported for any context here, whereas the real GoogleApiAvailability checks
        /// the device's Play services and can return an error code.
        /// </summary>
        public int IsGooglePlayServicesAvailable(Context context) => ConnectionResult.Success;
        public bool IsUserResolvableError(int errorCode) => false;
        public string GetErrorString(int errorCode) => "error " + errorCode;
    }
}

namespace Firebase
{
    public class FirebaseApp
    {
        public static FirebaseApp InitializeApp(Context context)
        {
            Iid.FirebaseInstanceId.Instance.Token ??= Guid.NewGuid().ToString("N");
            return new FirebaseApp();
        }
    }
}

namespace Firebase.Iid
{
    public class FirebaseInstanceId
    {
        public static FirebaseInstanceId Instance { get; } = new FirebaseInstanceId();
        public string Token { get; internal set; }
    }

    public class FirebaseInstanceIdService : Service
    {
        public virtual void OnTokenRefresh() { }
    }
}

namespace Firebase.Messaging
{
    public class RemoteMessage
    {
        public RemoteMessage(IDictionary<string, string> data) { Data = data; }
        public IDictionary<string, string> Data { get; }
    }

    public class FirebaseMessagingService : Service
    {
        public virtual void OnMessageReceived(RemoteMessage message) { }
    }
}
