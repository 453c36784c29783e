/*
 * Stand-in for the Android host: contexts and intents, packages and permissions, Uris, bundles,
 * files in the device's folder, the Support v4 helpers, Log and the Java types the app names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics.Drawables;
using Android.Net;
using Android.OS;
using AndroidHost;
using Uri = Android.Net.Uri;

namespace Android.Content
{
    public class Context
    {
        public const string ConnectivityService = "connectivity", ClipboardService = "clipboard", NotificationService = "notification";
        public string PackageName => Device.PackageName;
        public PackageManager PackageManager { get; } = new PackageManager();
        public Java.IO.File FilesDir => new Java.IO.File(System.IO.Directory.CreateDirectory(System.IO.Path.Combine(Device.Folder, "files")).FullName);

        public virtual void StartActivity(Intent intent) => Device.Start(intent, null, null);
        public string GetString(int resId) => Device.GetString(resId);
        public Drawable GetDrawable(int id) => Device.Known(id) ? new Drawable() : throw new Res.Resources.NotFoundException();

        /// <summary>
        /// Any name other than connectivity or clipboard gives a NotificationManager in this stub,
        /// where Android gives null for an unknown name.
        /// </summary>
        public object GetSystemService(string name) => name switch
        {
            ConnectivityService => new ConnectivityManager(),
            ClipboardService => new ClipboardManager(),
            _ => new NotificationManager(),
        };

        /// <summary>
        /// Always creates and returns the folder here, while on Android it can return null when
        /// shared storage is unavailable.
        /// </summary>
        public Java.IO.File GetExternalFilesDir(string type) =>
            new Java.IO.File(System.IO.Directory.CreateDirectory(System.IO.Path.Combine(Device.Folder, "external", type)).FullName);
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class IntentFilterAttribute : Attribute
    {
        public readonly string[] Actions;
        public IntentFilterAttribute(string[] actions) { Actions = actions; }
    }

    [Flags]
    public enum ActivityFlags { GrantReadUriPermission = 1, NewTask = 268435456 }

    public class DialogClickEventArgs : EventArgs { }

    public class Intent
    {
        public const string ActionView = "android.intent.action.VIEW", ActionDial = "android.intent.action.DIAL",
            ActionMain = "android.intent.action.MAIN", ActionGetContent = "android.intent.action.GET_CONTENT",
            ActionChooser = "android.intent.action.CHOOSER", CategoryOpenable = "android.intent.category.OPENABLE",
            ExtraAllowMultiple = "android.intent.extra.ALLOW_MULTIPLE", ExtraIntent = "android.intent.extra.INTENT";

        internal Type Component;
        public string Action, Type, Package;
        public Uri Data { get; set; }
        public ClipData ClipData { get; set; }
        readonly Dictionary<string, object> extras = new Dictionary<string, object>();
        readonly List<string> categories = new List<string>();

        public Intent() { }
        public Intent(string action, Uri uri = null) { Action = action; Data = uri; }
        public Intent(Context packageContext, Type type) { Component = type; }

        public Intent PutExtra(string name, object value) { extras[name] = value; return this; }
        public string GetStringExtra(string name) => extras.GetValueOrDefault(name) as string;
        public Bundle GetBundleExtra(string name) => extras.GetValueOrDefault(name) as Bundle;
        public object GetParcelableExtra(string name) => extras.GetValueOrDefault(name);
        public Intent AddCategory(string category) { categories.Add(category); return this; }
        public Intent SetType(string type) { Type = type; return this; }
        public Intent SetDataAndType(Uri data, string type) { Data = data; Type = type; return this; }
        /// <summary>
        /// The flags are dropped in this stub, unlike Android, which keeps them on the intent, so a
        /// read grant is never recorded.
        /// </summary>
        public Intent AddFlags(ActivityFlags flags) => this;
        /// <summary>
        /// The title is ignored here; Android passes it to the chooser as its title.
        /// </summary>
        public static Intent CreateChooser(Intent target, string title) => new Intent(ActionChooser).PutExtra(ExtraIntent, target);

        public override string ToString() =>
            string.Join(" ", new object[] { Action, Package, Data, Type }.Concat(categories).Concat(extras.Select(e => $"{e.Key}=[{e.Value}]")).Where(p => p != null));
    }

    public class ClipData
    {
        public class Item
        {
            public Item(Uri uri) { Uri = uri; }
            public Item(string text) { Text = text; }
            public Uri Uri { get; }
            public string Text { get; }
        }

        readonly List<Item> items = new List<Item>();
        public int ItemCount => items.Count;
        public Item GetItemAt(int index) => items[index];
        public void AddItem(Item item) => items.Add(item);

        public static ClipData NewPlainText(string label, string text)
        {
            var clip = new ClipData();
            clip.AddItem(new Item(text));
            return clip;
        }
    }

    public class ClipboardManager
    {
        /// <summary>
        /// Keeps only the first item's text in this stub, and has no getter, unlike Android's
        /// clipboard, which keeps the whole ClipData.
        /// </summary>
        public ClipData PrimaryClip { set => Device.Clipboard = value.GetItemAt(0).Text; }
    }
}

namespace Android.Content.PM
{
    public enum Permission { Granted = 0, Denied = -1 }
    public enum ScreenOrientation { Unspecified = -1, Portrait = 1 }
    public enum PackageInfoFlags { Activities = 1 }
    public class PackageInfo { public string PackageName; }

    public class PackageManager
    {
        public class NameNotFoundException : Exception { public NameNotFoundException(string name) : base(name) { } }

        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags) =>
            Device.Installed.Contains(packageName) ? new PackageInfo { PackageName = packageName } : throw new NameNotFoundException(packageName);

        public Intent GetLaunchIntentForPackage(string packageName) =>
            Device.Installed.Contains(packageName) ? new Intent(Intent.ActionMain) { Package = packageName } : null;
    }
}

namespace Android.Content.Res
{
    public class Resources
    {
        public class NotFoundException : Exception { }
    }
}

namespace Android.Net
{
    public class Uri
    {
        readonly string text;
        Uri(string text) { this.text = text; }
        public static Uri Parse(string uriString) => new Uri(uriString);
        public static Uri FromFile(Java.IO.File file) => new Uri("file://" + file.AbsolutePath);
        public override string ToString() => text;
    }

    public class NetworkInfo { public bool IsConnected => Device.Online; }

    public class ConnectivityManager
    {
        public NetworkInfo ActiveNetworkInfo => Device.Online ? new NetworkInfo() : null;
    }
}

namespace Android.OS
{
    /// <summary>
    /// Holds strings only here, while an Android Bundle holds values of many types.
    /// </summary>
    public class Bundle
    {
        readonly Dictionary<string, string> values = new Dictionary<string, string>();
        public void PutString(string key, string value) => values[key] = value;
        public string GetString(string key) => values.GetValueOrDefault(key);
        public ICollection<string> KeySet() => values.Keys;
        public override string ToString() => string.Join(" ", values.Select(v => v.Key + "=" + v.Value));
    }

    public enum BuildVersionCodes { N = 24 }

    public static class Build
    {
        public static class VERSION
        {
            public static string Sdk => Device.Sdk.ToString();
            public static BuildVersionCodes SdkInt => (BuildVersionCodes)Device.Sdk;
        }
    }

    public static class Environment
    {
        public const string DirectoryPictures = "Pictures", DirectoryDownloads = "Download";
    }
}

namespace Android.Provider
{
    public static class MediaStore
    {
        public const string ActionImageCapture = "android.media.action.IMAGE_CAPTURE", ExtraOutput = "output",
            ExtraFinishOnCompletion = "android.intent.extra.finishOnCompletion";
    }
}

namespace Android.Runtime
{
    public class GeneratedEnumAttribute : Attribute { }
}

namespace Android
{
    public static class Manifest
    {
        public static class Permission { public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE"; }
    }

    public static class Resource
    {
        public static class Id { public const int Home = 16908332; }
    }
}

namespace Android.Support.V4.App
{
    public static class ActivityCompat
    {
        public static void RequestPermissions(Activity activity, string[] permissions, int requestCode) => Device.PermissionRequest = (activity, permissions, requestCode);
    }
}

namespace Android.Support.V4.Content
{
    public static class ContextCompat
    {
        public static Permission CheckSelfPermission(Context context, string permission) => Device.Granted.Contains(permission) ? Permission.Granted : Permission.Denied;
        public static Drawable GetDrawable(Context context, int id) => context.GetDrawable(id);
    }

    public static class FileProvider
    {
        /// <summary>
        /// Builds the URI for any file under the device folder, unlike Android, which throws when
        /// no provider with that authority covers the file's path.
        /// </summary>
        public static Uri GetUriForFile(Context context, string authority, Java.IO.File file) =>
            Uri.Parse($"content://{authority}/{System.IO.Path.GetRelativePath(Device.Folder, file.AbsolutePath)}");
    }
}

namespace Android.Util
{
    public static class Log
    {
        public static void Debug(string tag, string msg)
        {
            Device.Log.Add(tag + ": " + msg);
            Console.WriteLine("D/" + tag + ": " + msg);
        }
    }
}

namespace Android.Graphics { public class Bitmap { } }

namespace Android.Graphics.Drawables { public class Drawable { } }

namespace Java.Lang
{
    public class Exception : System.Exception { }
}

namespace Java.IO
{
    public class File
    {
        public File(string pathname) { AbsolutePath = System.IO.Path.GetFullPath(pathname); }
        public string AbsolutePath { get; }

        /// <summary>
        /// No check on the prefix here, while Java throws when it is shorter than three characters.
        /// </summary>
        public static File CreateTempFile(string prefix, string suffix, File directory)
        {
            var path = System.IO.Path.Combine(directory.AbsolutePath, prefix + Random.Shared.NextInt64(long.MaxValue) + suffix);
            System.IO.File.Create(path).Dispose();
            return new File(path);
        }
    }
}
