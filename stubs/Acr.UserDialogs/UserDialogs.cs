// Stand-in for the Acr.UserDialogs package (not served): the loading dialogs and toasts that the app
// shows are kept here, and the phone (stubs/Phone) draws them on its screen.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace Acr.UserDialogs
{
    public enum MaskType
    {
        Black,
        Gradient,
        Clear,
        None
    }

    public class ToastConfig
    {
        public ToastConfig(string message)
        {
            Message = message;
        }

        public string Message { get; }
        public TimeSpan Duration { get; private set; } = TimeSpan.FromSeconds(2.5);
        public Color? MessageTextColor { get; private set; }
        public Color? BackgroundColor { get; private set; }

        public ToastConfig SetDuration(int millis)
        {
            Duration = TimeSpan.FromMilliseconds(millis);
            return this;
        }

        public ToastConfig SetMessageTextColor(Color color)
        {
            MessageTextColor = color;
            return this;
        }

        public ToastConfig SetBackgroundColor(Color color)
        {
            BackgroundColor = color;
            return this;
        }
    }

    public class UserDialogs
    {
        public static UserDialogs Instance { get; } = new UserDialogs();

        readonly List<string> loadings = new List<string>();
        readonly List<ShownToast> toasts = new List<ShownToast>();

        /// <summary>
        /// Shows a loading dialog with the title until the returned object is disposed.
        /// </summary>
        public IDisposable Loading(string title = null, Action onCancel = null, string cancelText = null, bool show = true, MaskType? maskType = null)
        {
            var dialog = new Dialog(this, title ?? "");
            if (show)
                lock (loadings)
                    loadings.Add(dialog.Title);
            return dialog;
        }

        public IDisposable Toast(ToastConfig config)
        {
            var toast = new ShownToast { Config = config };
            lock (toasts)
                toasts.Add(toast);
            return toast;
        }

        /// <summary>The titles of the loading dialogs on the screen, oldest first.</summary>
        public IList<string> OpenLoadings()
        {
            lock (loadings)
                return loadings.ToList();
        }

        /// <summary>
        /// The toasts on the screen: those still within their duration, and those no screen has
        /// shown yet. Each toast counts as shown from this call on.
        /// </summary>
        public IList<string> TakeToasts()
        {
            lock (toasts)
            {
                var now = DateTime.UtcNow;
                toasts.RemoveAll(t => t.ShownAt != null && now - t.ShownAt > t.Config.Duration);
                foreach (var t in toasts)
                    t.ShownAt = t.ShownAt ?? now;
                return toasts.Select(t => t.Config.Message).ToList();
            }
        }

        class Dialog : IDisposable
        {
            readonly UserDialogs owner;
            bool disposed;

            public Dialog(UserDialogs owner, string title)
            {
                this.owner = owner;
                Title = title;
            }

            public string Title { get; }

            public void Dispose()
            {
                if (disposed)
                    return;
                disposed = true;
                lock (owner.loadings)
                    owner.loadings.Remove(Title);
            }
        }

        class ShownToast : IDisposable
        {
            public ToastConfig Config;
            public DateTime? ShownAt;

            public void Dispose()
            {
                ShownAt = DateTime.MinValue;
            }
        }
    }
}
