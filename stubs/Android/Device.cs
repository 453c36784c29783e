/*
 * Stand-in for the Android host: the device itself. One UI thread with its SynchronizationContext,
 * the back stack of activities, the shown dialogs and the state a user sees or sets (connection,
 * permissions, installed packages, clipboard, external intents, notifications). The methods under
 * "What the user does" are the Launcher's commands; Screen() prints what is on the screen.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using Firebase.Iid;
using Firebase.Messaging;

namespace AndroidHost
{
    public static class Device
    {
        public static bool Online = true;
        public static int Sdk = 24;
        public static Assembly App;
        public static string PackageName, Folder, Clipboard, Toast, FileInput, Crash;
        public static readonly Context AppContext = new Context();
        public static readonly List<Activity> Stack = new List<Activity>();
        public static readonly List<Dialog> Dialogs = new List<Dialog>();
        public static readonly List<Intent> External = new List<Intent>();
        public static readonly List<Notification> Notifications = new List<Notification>();
        public static readonly List<string> Log = new List<string>();
        public static readonly HashSet<string> Granted = new HashSet<string>(), Installed = new HashSet<string>();
        public static (Activity Activity, string[] Permissions, int Code)? PermissionRequest;
        public static (Activity Activity, int Code)? ResultRequest;
        public static Activity Top => Stack.LastOrDefault();

        // ---- the UI thread: a new context at each launch, so the work of a closed app is dropped
        sealed class UiContext : SynchronizationContext
        {
            internal int Operations;
            public override void Post(SendOrPostCallback d, object state) => Enqueue(this, () => d(state));
            public override void Send(SendOrPostCallback d, object state) => Run(() => d(state));
            public override void OperationStarted() => Interlocked.Increment(ref Operations);
            public override void OperationCompleted() => Interlocked.Decrement(ref Operations);
            public override SynchronizationContext CreateCopy() => this;
        }

        static UiContext ui = new UiContext();
        static int queued;
        static readonly BlockingCollection<(UiContext, Action)> queue = new BlockingCollection<(UiContext, Action)>();
        static readonly Thread thread = new Thread(Loop) { IsBackground = true, Name = "main" };

        static Device() => thread.Start();

        static void Enqueue(UiContext from, Action action)
        {
            if (from != ui) return;
            Interlocked.Increment(ref queued);
            queue.Add((from, action));
        }

        static void Loop()
        {
            foreach (var (from, action) in queue.GetConsumingEnumerable())
            {
                SynchronizationContext.SetSynchronizationContext(from);
                try { if (from == ui) action(); }
                catch (Exception e) { Crashed(e); }
                finally { Interlocked.Decrement(ref queued); }
            }
        }

        static void Crashed(Exception e)
        {
            Crash = e.ToString();
            Console.WriteLine("CRASH: " + Crash);
            // An uncaught exception on the UI thread only records its trace and closes the app
            // here, with no crash dialog from the system as on Android.
            Close();
        }

        static void Close()
        {
            foreach (var activity in Stack) activity.IsFinishing = true;
            Stack.Clear();
            Dialogs.Clear();
            PermissionRequest = null;
            ResultRequest = null;
            ui = new UiContext();
        }

        public static void Post(Action action) => Enqueue(ui, action);

        /// <summary>Runs the action on the UI thread and waits for it.</summary>
        public static void Run(Action action)
        {
            if (Thread.CurrentThread == thread) { action(); return; }
            using var done = new ManualResetEventSlim();
            Post(() => { try { action(); } finally { done.Set(); } });
            done.Wait();
        }

        /// <summary>Waits until the UI thread has no queued work and no async void method runs.</summary>
        public static void WaitIdle(double seconds = 15)
        {
            var end = DateTime.Now.AddSeconds(seconds);
            for (int calm = 0; calm < 3 && DateTime.Now < end; calm = queued + ui.Operations == 0 ? calm + 1 : 0)
                Thread.Sleep(20);
        }

        // ---- starting
        /// <summary>A new device with the app installed: empty data folder, no permission granted.</summary>
        public static void Reset(Assembly app)
        {
            Run(Close);
            App = app;
            PackageName = XDocument.Load(Path.Combine(System.AppContext.BaseDirectory, "Properties", "AndroidManifest.xml")).Root.Attribute("package").Value;
            if (Folder != null) Directory.Delete(Folder, true);
            Folder = Directory.CreateTempSubdirectory("device-").FullName;
            Online = true;
            Sdk = 24;
            Clipboard = Toast = FileInput = Crash = null;
            Granted.Clear();
            Installed.Clear();
            Installed.Add(PackageName);
            External.Clear();
            Notifications.Clear();
            Log.Clear();
            FirebaseInstanceId.Instance.Token = null;
        }

        /// <summary>Closes the app and starts the given activity, or the MainLauncher one.</summary>
        public static void Launch(Type first = null)
        {
            Run(() => { Close(); Crash = null; FileInput = null; External.Clear(); });
            first ??= App.GetTypes().First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            Run(() => AppContext.StartActivity(new Intent(AppContext, first)));
        }

        internal static void Start(Intent intent, Activity caller, int? requestCode)
        {
            if (intent.Component == null)
            {
                // An intent without a component is never resolved against installed apps, as
                // Android would do or throw when nothing matches; it is only recorded in External,
                // and nothing answers it until the Result command.
                External.Add(intent);
                if (requestCode != null) ResultRequest = (caller, requestCode.Value);
                return;
            }
            // A NoHistory activity is dropped here as soon as another activity starts, with no
            // lifecycle callback, whereas Android finishes it when the user leaves it and calls
            // its OnPause and OnDestroy.
            if (Top != null && Top.GetType().GetCustomAttribute<ActivityAttribute>()?.NoHistory == true) Remove(Top);
            var activity = (Activity)Activator.CreateInstance(intent.Component);
            activity.Intent = intent;
            Stack.Add(activity);
            // Only OnCreate, always with no saved state, and then OnResume run; OnStart, and
            // OnPause of the activity underneath, are never called here, unlike Android.
            activity.OnCreate(null);
            if (!activity.IsFinishing) activity.OnResume();
        }

        internal static void Remove(Activity activity)
        {
            activity.IsFinishing = true;
            Stack.Remove(activity);
            Dialogs.RemoveAll(d => d.Owner == activity);
            if (PermissionRequest?.Activity == activity) PermissionRequest = null;
            if (ResultRequest?.Activity == activity) ResultRequest = null;
        }

        // ---- resources of the app: Resource.designer.cs gives the names, Resources/ the values
        static IEnumerable<FieldInfo> Ids(string kind = null) => App.GetTypes().First(t => t.Name == "Resource" && !t.IsNested)
            .GetNestedTypes().Where(k => kind == null || k.Name == kind).SelectMany(k => k.GetFields());

        internal static string Name(string kind, int id) =>
            Ids(kind).FirstOrDefault(f => (int)f.GetValue(null) == id)?.Name ?? throw new Android.Content.Res.Resources.NotFoundException();

        internal static bool Known(int id) => Ids().Any(f => (int)f.GetValue(null) == id);

        internal static string Resource(params string[] path) => Path.Combine(new[] { System.AppContext.BaseDirectory, "Resources" }.Concat(path).ToArray());

        internal static string GetString(int id) =>
            XDocument.Load(Resource("values", "strings.xml")).Root.Elements("string").First(e => (string)e.Attribute("name") == Name("String", id)).Value;

        internal static void Inflate(Activity activity, int layout)
        {
            XNamespace android = "http://schemas.android.com/apk/res/android";
            foreach (var element in XDocument.Load(Resource("layout", Name("Layout", layout) + ".axml")).Descendants())
            {
                var kind = element.Name.LocalName;
                var type = typeof(View).Assembly.GetType("Android.Widget." + kind) ?? typeof(View).Assembly.GetType("Android.Webkit." + kind) ?? typeof(View);
                var view = (View)Activator.CreateInstance(type);
                view.Owner = activity;
                view.Name = ((string)element.Attribute(android + "id"))?.Replace("@+id/", "");
                view.Id = view.Name == null ? 0 : (int)Ids("Id").First(f => f.Name == view.Name).GetValue(null);
                if (view is TextView text) text.Text = (string)element.Attribute(android + "text") ?? "";
                view.Visibility = Enum.Parse<ViewStates>((string)element.Attribute(android + "visibility") ?? "visible", true);
                activity.Views.Add(view);
            }
        }

        // ---- what the user does
        // The target is found before the app's code runs, so a wrong command is no crash of the app.
        static T View<T>(string name) where T : View => (T)Top.Views.First(v => v.Name == name);
        static WebView Web => Top.Views.OfType<WebView>().First();

        public static void Tap(string id) { var view = View<View>(id); Run(view.PerformClick); }
        public static void Type(string id, string text) { var view = View<TextView>(id); Run(() => view.Text = text); }
        public static void Done(string id) { var view = View<TextView>(id); Run(() => view.PerformEditorAction(Android.Views.InputMethods.ImeAction.Done)); }
        public static void Back() { var top = Top ?? throw new InvalidOperationException("no screen"); Run(() => { if (!top.OnKeyDown(Keycode.Back, new KeyEvent())) top.Finish(); }); }
        public static void Home() { var top = Top ?? throw new InvalidOperationException("no screen"); Run(() => top.OnOptionsItemSelected(new MenuItem(global::Android.Resource.Id.Home))); }
        public static void Link(string url) { var web = Web; Run(() => web.Follow(url)); }
        public static void Upload() { var web = Web; Run(() => FileInput = web.ChooseFile() ? "waiting" : "refused"); }

        public static void PressDialog(bool positive)
        {
            var dialog = Dialogs.OfType<AlertDialog>().Last();
            Run(() =>
            {
                dialog.Dismiss();
                (positive ? dialog.Positive : dialog.Negative).Handler?.Invoke(dialog, new DialogClickEventArgs());
            });
        }

        /// <summary>Answers the pending permission request.</summary>
        public static void Permission(bool grant)
        {
            var (activity, permissions, code) = PermissionRequest ?? throw new InvalidOperationException("no permission request");
            // One answer covers every permission of the request, all granted or all denied,
            // whereas Android asks the user about each permission group separately.
            var results = permissions.Select(_ => grant ? Android.Content.PM.Permission.Granted : Android.Content.PM.Permission.Denied).ToArray();
            PermissionRequest = null;
            if (grant) Granted.UnionWith(permissions);
            Run(() => activity.OnRequestPermissionsResult(code, permissions, results));
        }

        /// <summary>Answers the pending StartActivityForResult: null data for a photo, one Uri in Data, several in ClipData.</summary>
        public static void Result(Result result, params string[] uris)
        {
            var (activity, code) = ResultRequest ?? throw new InvalidOperationException("no activity waits for a result");
            ResultRequest = null;
            Intent data = null;
            if (uris.Length == 1) data = new Intent { Data = Android.Net.Uri.Parse(uris[0]) };
            if (uris.Length > 1)
            {
                data = new Intent { ClipData = new ClipData() };
                foreach (var uri in uris) data.ClipData.AddItem(new ClipData.Item(Android.Net.Uri.Parse(uri)));
            }
            Run(() => activity.OnActivityResult(code, result, data));
        }

        /// <summary>A push message reaches the app's service that filters MESSAGING_EVENT.</summary>
        public static void Push(IDictionary<string, string> data) => Run(() =>
        {
            var type = App.GetTypes().First(t => t.GetCustomAttribute<IntentFilterAttribute>()?.Actions.Contains("com.google.firebase.MESSAGING_EVENT") == true);
            ((FirebaseMessagingService)Activator.CreateInstance(type)).OnMessageReceived(new RemoteMessage(data));
        });

        public static void TapNotification(int index)
        {
            var notification = Notifications[index];
            Run(() =>
            {
                if (notification.AutoCancel) Notifications.Remove(notification);
                AppContext.StartActivity(notification.ContentIntent.Intent);
            });
        }

        // ---- what the user sees
        public static string Screen()
        {
            var s = new StringBuilder();
            Run(() =>
            {
                s.AppendLine($"activity: {Top?.GetType().Name ?? "(none)"}   stack: {string.Join(" > ", Stack.Select(a => a.GetType().Name))}");
                foreach (var view in Top?.Views.Where(v => v.Name != null) ?? Enumerable.Empty<View>())
                {
                    s.Append($"  {view.Name} {view.GetType().Name}");
                    if (view is TextView text) s.Append($" \"{text.Text}\"");
                    if (view is WebView web) s.Append($" {web.Url} \"{web.Title}\"");
                    s.AppendLine(view.Visibility == ViewStates.Visible ? "" : " (" + view.Visibility.ToString().ToLower() + ")");
                }
                foreach (var dialog in Dialogs) s.AppendLine("dialog: " + dialog);
                if (Toast != null) s.AppendLine("toast: " + Toast);
                if (Clipboard != null) s.AppendLine("clipboard: " + Clipboard);
                if (PermissionRequest != null) s.AppendLine("permission request: " + string.Join(", ", PermissionRequest.Value.Permissions));
                if (ResultRequest != null) s.AppendLine("waiting for the result of the last external intent");
                if (FileInput != null) s.AppendLine("file input: " + FileInput);
                for (int i = 0; i < External.Count; i++) s.AppendLine($"external intent {i}: {External[i]}");
                for (int i = 0; i < Notifications.Count; i++) s.AppendLine($"notification {i}: {Notifications[i]}");
                if (!Online) s.AppendLine("offline");
                if (Crash != null) s.AppendLine("crash: " + Crash.Split('\n')[0]);
            });
            return s.ToString();
        }
    }
}
