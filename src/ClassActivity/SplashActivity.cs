/*
 * Launcher activity shown with the splash theme: on each resume, a background task waits three
 * seconds and then starts the login activity on the UI thread. NoHistory keeps the splash out of
 * the back stack, so Back from the login screen does not return here.
 */
using Android.App;
using Android.Util;
using System.Threading.Tasks;

namespace Lanrora.ClassActivity
{
    //=====================================
    //Activity que inicializa o aplicativo
    [Activity(Icon = "@drawable/Icon", Theme = "@style/MyTheme.Splash", MainLauncher = true, NoHistory = true)]
    public class SplashActivity : Activity
    {
        /// <summary>
        /// Log tag built from the type name.
        /// </summary>
        static readonly string TAG = "X:" + typeof(SplashActivity).Name;

        protected override void OnCreate(Android.OS.Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        protected override void OnResume()
        {
            base.OnResume();
            // Created but not started, so the continuation can be attached before the work runs.
            Task startupWork = new Task(() =>
            {
                Log.Debug(TAG, "Aguarde 3 segundos");
                Task.Delay(3000).Wait();  // Simulate a bit of startup work.
                Log.Debug(TAG, "Abre a tela Main(login) ou antes login");
            });

            startupWork.ContinueWith(t =>
            {
                StartActivity(new Android.Content.Intent(Application.Context, typeof(MainActivity)));
            }, TaskScheduler.FromCurrentSynchronizationContext());
            startupWork.Start();
        }
    }
}
