/*
 * Stand-in for the Android host: views and widgets. Device.Inflate makes them from the app's
 * layout files; the Launcher's tap, type and done commands raise their events.
 */
using System;
using Android.App;
using Android.Views.InputMethods;

namespace Android.Views
{
    public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }
    public enum Keycode { Back = 4 }
    [Flags]
    public enum WindowManagerFlags { DrawsSystemBarBackgrounds = -2147483648 }

    public class KeyEvent { }

    public interface IMenuItem { int ItemId { get; } }

    class MenuItem : IMenuItem
    {
        public MenuItem(int itemId) { ItemId = itemId; }
        public int ItemId { get; }
    }

    public class Window { public void AddFlags(WindowManagerFlags flags) { } }

    public class View
    {
        internal Activity Owner;
        internal string Name;
        public int Id { get; internal set; }
        public ViewStates Visibility { get; set; }
        public event EventHandler Click;
        internal void PerformClick() => Click?.Invoke(this, EventArgs.Empty);
    }
}

namespace Android.Views.InputMethods
{
    public enum ImeAction { Done = 6 }
}

namespace Android.Widget
{
    using Android.Content;
    using Android.Views;

    public class TextView : View
    {
        public string Text { get; set; }
        public event EventHandler<EditorActionEventArgs> EditorAction;
        internal void PerformEditorAction(ImeAction action) => EditorAction?.Invoke(this, new EditorActionEventArgs { ActionId = action });

        public class EditorActionEventArgs : EventArgs
        {
            public ImeAction ActionId { get; internal set; }
            public bool Handled { get; set; }
        }
    }

    public class EditText : TextView { }
    public class Button : TextView { }
    public class ProgressBar : View { }

    public enum ToastLength { Short = 0, Long = 1 }

    public class Toast
    {
        string text;
        /// <summary>
        /// The duration is ignored, and the text stays in Device.Toast until another toast or a
        /// Reset replaces it, unlike Android, where a toast disappears after its length.
        /// </summary>
        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast { text = text };
        public void Show() => AndroidHost.Device.Toast = text;
    }
}
