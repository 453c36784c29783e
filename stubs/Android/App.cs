/*
 * Stand-in for the Android host: Android.App. Activities live on the device's back stack (see
 * Device.Start); dialogs, toasts and notifications are kept by the device so the screen shows them.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.PM;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Views;
using AndroidHost;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ActivityAttribute : Attribute
    {
        public string Label, Icon, Theme;
        public bool MainLauncher, NoHistory;
        public ScreenOrientation ScreenOrientation;
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ServiceAttribute : Attribute { }

    public enum Result { Canceled = 0, Ok = -1 }

    public static class Application
    {
        public static Context Context => Device.AppContext;
    }

    public class Activity : Context
    {
        internal readonly List<View> Views = new List<View>();
        public Intent Intent { get; set; }
        public bool IsFinishing { get; internal set; }
        public Window Window { get; } = new Window();
        public ActionBar ActionBar { get; } = new ActionBar();

        protected internal virtual void OnCreate(Bundle savedInstanceState) { }
        protected internal virtual void OnResume() { }
        protected internal virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) { }
        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;
        public virtual bool OnKeyDown(Keycode keyCode, KeyEvent e) => false;

        public void SetContentView(int layoutResID) => Device.Inflate(this, layoutResID);
        public T FindViewById<T>(int id) where T : View => (T)Views.Find(v => v.Id == id && v is T);
        public void Finish() => Device.Remove(this);
        public void RunOnUiThread(Action action) => Device.Post(action);
        public void StartActivityForResult(Intent intent, int requestCode) => Device.Start(intent, this, requestCode);
        public override void StartActivity(Intent intent) => Device.Start(intent, this, null);
    }

    public class Service : Context { }

    public class ActionBar
    {
        /// <summary>
        /// Both ActionBar setters do nothing in this stub, unlike Android, where they enable and
        /// show the home button as up.
        /// </summary>
        public void SetHomeButtonEnabled(bool enabled) { }
        public void SetDisplayHomeAsUpEnabled(bool showHomeAsUp) { }
    }

    public class Dialog
    {
        internal readonly Activity Owner;
        public Dialog(Context context) { Owner = context as Activity; }
        public bool IsShowing => Device.Dialogs.Contains(this);
        public void SetCancelable(bool flag) { }
        public void Show() { if (!IsShowing) Device.Dialogs.Add(this); }
        public void Dismiss() => Device.Dialogs.Remove(this);
    }

    public class AlertDialog : Dialog
    {
        public string Title, Message;
        internal (string Text, EventHandler<DialogClickEventArgs> Handler) Positive, Negative;
        AlertDialog(Context context) : base(context) { }
        public override string ToString() => $"{Title} | {Message} |" + (Positive.Text == null ? "" : $" [{Positive.Text}]") + (Negative.Text == null ? "" : $" [{Negative.Text}]");

        public class Builder
        {
            readonly AlertDialog dialog;
            public Builder(Context context) { dialog = new AlertDialog(context); }
            public Builder SetTitle(string title) { dialog.Title = title; return this; }
            public Builder SetMessage(string message) { dialog.Message = message; return this; }
            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) { dialog.Positive = (text, handler); return this; }
            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) { dialog.Negative = (text, handler); return this; }
            /// <summary>
            /// The flag is ignored in this stub, unlike Android, where false keeps back and outside
            /// taps from closing the dialog.
            /// </summary>
            public Builder SetCancelable(bool cancelable) => this;
            public AlertDialog Create() => dialog;
        }
    }

    public enum ProgressDialogStyle { Spinner }

    public class ProgressDialog : Dialog
    {
        public ProgressDialog(Context context, int theme) : base(context) { }
        public bool Indeterminate { get; set; }
        public void SetProgressStyle(ProgressDialogStyle style) { }
        public void SetIndeterminateDrawable(Drawable d) { }
        public override string ToString() => "(loader spinning)";
    }

    [Flags]
    public enum PendingIntentFlags { OneShot = 1073741824, UpdateCurrent = 134217728 }

    public class PendingIntent
    {
        internal Intent Intent;
        /// <summary>
        /// requestCode and flags are ignored in this stub; on Android OneShot lets the
        /// PendingIntent be used only once.
        /// </summary>
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent { Intent = intent };
    }

    public class Notification
    {
        internal string Title, Text;
        internal bool AutoCancel;
        internal PendingIntent ContentIntent;
        public override string ToString() => $"{Title} | {Text}";

        public class Builder
        {
            readonly Notification notification = new Notification();
            public Builder(Context context) { }
            public Builder SetSmallIcon(int icon) => this;
            public Builder SetContentTitle(string title) { notification.Title = title; return this; }
            public Builder SetContentText(string text) { notification.Text = text; return this; }
            public Builder SetAutoCancel(bool autoCancel) { notification.AutoCancel = autoCancel; return this; }
            public Builder SetContentIntent(PendingIntent intent) { notification.ContentIntent = intent; return this; }
            public Notification Build() => notification;
        }
    }

    public class NotificationManager
    {
        /// <summary>
        /// The id is ignored in this stub, so each call adds one more notification, unlike Android,
        /// where a new one with the same id replaces the earlier.
        /// </summary>
        public void Notify(int id, Notification notification) => Device.Notifications.Add(notification);
    }
}
