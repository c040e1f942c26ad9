// Stand-in for the parts of Mono.Android that the app's Android code uses (Android cannot run on these
// machines). Activities start on the main Looper, activity results and broadcasts are posted to it,
// alarms fire at their time, and notifications stay posted until cancelled; SystemUI holds what the
// person sees of the system: dialogs, the chooser and the links handed to other apps.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.Content;
using Android.OS;

namespace Android.App
{
    public enum Result
    {
        Canceled = 0,
        Ok = -1
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
    }

    public class Activity : Context
    {
        public ContentResolver ContentResolver { get; } = new ContentResolver();

        /// <summary>
        /// Starts the assembly's launcher activity (the one marked MainLauncher) on the main Looper,
        /// as Android's launcher does.
        /// </summary>
        public static Activity Launch(Assembly assembly)
        {
            var type = assembly.GetTypes().Single(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            var activity = (Activity)Activator.CreateInstance(type);
            Application.Context = activity;
            Looper.MainLooper.Post(() => activity.OnCreate(null));
            return activity;
        }

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        public void StartActivityForResult(Intent intent, int requestCode)
        {
            var target = intent.Chooser ?? intent;
            SystemUI.OpenChooser(new SystemUI.ChooserRequest(this, requestCode, intent.ChooserTitle ?? "", target.Type));
        }

        internal void DeliverResult(int requestCode, Result resultCode, Intent data)
        {
            Looper.MainLooper.Post(() => OnActivityResult(requestCode, resultCode, data));
        }

        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
        }

        public virtual void OnBackPressed()
        {
            Finish();
        }

        public void Finish()
        {
            Looper.MainLooper.Quit();
        }
    }

    public class Application : Context
    {
        public static Context Context { get; internal set; }
    }

    [Flags]
    public enum PendingIntentFlags
    {
        CancelCurrent = 0x10000000,
        UpdateCurrent = 0x8000000,
        Immutable = 0x4000000
    }

    public sealed class PendingIntent
    {
        PendingIntent(Context context, Intent intent)
        {
            Context = context;
            Intent = intent;
        }

        internal Context Context { get; }
        internal Intent Intent { get; }

        public static PendingIntent GetBroadcast(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            return new PendingIntent(context, intent);
        }

        /// <summary>Delivers the broadcast to the receiver that the intent names, on the main Looper.</summary>
        internal void Send()
        {
            Looper.MainLooper?.Post(() =>
            {
                var receiver = (BroadcastReceiver)Activator.CreateInstance(Intent.Component);
                receiver.OnReceive(Context, Intent);
            });
        }
    }

    public enum AlarmType
    {
        RtcWakeup = 0,
        Rtc = 1
    }

    public sealed class AlarmManager
    {
        readonly List<Timer> alarms = new List<Timer>();

        /// <summary>Sends the operation at triggerAtMillis (milliseconds since 1970, UTC).</summary>
        public void Set(AlarmType type, long triggerAtMillis, PendingIntent operation)
        {
            var due = Math.Max(0, triggerAtMillis - DateTimeOffset.UtcNow.ToUnixTimeMilliseconds());
            Timer timer = null;
            timer = new Timer(_ =>
            {
                lock (alarms)
                    alarms.Remove(timer);
                timer.Dispose();
                operation.Send();
            });
            lock (alarms)
                alarms.Add(timer);
            timer.Change(due, Timeout.Infinite);
        }
    }

    public enum NotificationImportance
    {
        Low = 2,
        Default = 3,
        High = 4
    }

    public sealed class NotificationChannel
    {
        public NotificationChannel(string id, string name, NotificationImportance importance)
        {
            Id = id;
            Name = name;
            Importance = importance;
        }

        public string Id { get; }
        public string Name { get; }
        public NotificationImportance Importance { get; }
        public string Description { get; set; }
    }

    public sealed class Notification
    {
        public string ChannelId { get; private set; }
        public string Title { get; private set; }
        public string Text { get; private set; }
        public int SmallIcon { get; private set; }

        public sealed class Builder
        {
            readonly Notification notification = new Notification();

            public Builder(Context context, string channelId)
            {
                notification.ChannelId = channelId;
            }

            public Builder SetContentTitle(string title)
            {
                notification.Title = title;
                return this;
            }

            public Builder SetContentText(string text)
            {
                notification.Text = text;
                return this;
            }

            public Builder SetSmallIcon(int icon)
            {
                notification.SmallIcon = icon;
                return this;
            }

            public Notification Build() => notification;
        }
    }

    public sealed class NotificationManager
    {
        readonly Dictionary<string, NotificationChannel> channels = new Dictionary<string, NotificationChannel>();
        readonly SortedDictionary<int, Notification> posted = new SortedDictionary<int, Notification>();

        public void CreateNotificationChannel(NotificationChannel channel)
        {
            lock (posted)
                channels[channel.Id] = channel;
        }

        /// <summary>
        /// Posts the notification under id, replacing one with the same id. As on Android 8 and
        /// later, a notification whose channel was never created, or without a small icon, is not
        /// shown.
        /// </summary>
        public void Notify(int id, Notification notification)
        {
            lock (posted)
            {
                if (notification.SmallIcon == 0)
                    throw new ArgumentException("Invalid notification (no valid small icon)");
                if (!channels.ContainsKey(notification.ChannelId ?? ""))
                {
                    Console.Error.WriteLine("NotificationService: No Channel found for " + notification.ChannelId);
                    return;
                }
                posted[id] = notification;
            }
        }

        public void CancelAll()
        {
            lock (posted)
                posted.Clear();
        }

        public Notification[] GetActiveNotifications()
        {
            lock (posted)
                return posted.Values.ToArray();
        }
    }

    /// <summary>
    /// What the person sees of the system over the app: dialogs, the chooser of a started activity,
    /// and the links handed to other apps. The stand-in phone draws it and answers it.
    /// </summary>
    public static class SystemUI
    {
        static readonly List<Dialog> dialogs = new List<Dialog>();
        static readonly List<string> links = new List<string>();
        static ChooserRequest chooser;

        public sealed class Dialog
        {
            public Dialog(string title, string message, IEnumerable<string> buttons, Action<string> onAnswer)
            {
                Title = title;
                Message = message;
                Buttons = buttons.Where(b => !string.IsNullOrEmpty(b)).ToArray();
                OnAnswer = onAnswer;
            }

            public string Title { get; }
            public string Message { get; }
            public string[] Buttons { get; }
            internal Action<string> OnAnswer { get; }
        }

        public sealed class ChooserRequest
        {
            internal ChooserRequest(Activity activity, int requestCode, string title, string type)
            {
                Activity = activity;
                RequestCode = requestCode;
                Title = title;
                Type = type;
            }

            internal Activity Activity { get; }
            internal int RequestCode { get; }
            public string Title { get; }
            public string Type { get; }
        }

        public static IList<Dialog> Dialogs
        {
            get
            {
                lock (dialogs)
                    return dialogs.ToList();
            }
        }

        public static IList<string> Links
        {
            get
            {
                lock (links)
                    return links.ToList();
            }
        }

        public static ChooserRequest Chooser => chooser;

        public static void ShowDialog(Dialog dialog)
        {
            lock (dialogs)
                dialogs.Add(dialog);
        }

        /// <summary>Presses a button of the top dialog; the app hears of it on the main Looper.</summary>
        public static bool Answer(string button)
        {
            Dialog top;
            lock (dialogs)
            {
                top = dialogs.LastOrDefault();
                if (top == null || !top.Buttons.Contains(button))
                    return false;
                dialogs.Remove(top);
            }
            Looper.MainLooper.Post(() => top.OnAnswer(button));
            return true;
        }

        public static void OpenLink(string uri)
        {
            lock (links)
                links.Add(uri);
        }

        internal static void OpenChooser(ChooserRequest request)
        {
            chooser = request;
        }

        /// <summary>
        /// Picks a file in the open chooser, or cancels it with null; the activity gets the result
        /// later, on the main Looper.
        /// </summary>
        public static bool Choose(string file)
        {
            var request = Interlocked.Exchange(ref chooser, null);
            if (request == null)
                return false;
            if (file == null)
                request.Activity.DeliverResult(request.RequestCode, Result.Canceled, null);
            else
                request.Activity.DeliverResult(request.RequestCode, Result.Ok, new Intent { Data = Net.Uri.Parse(new Uri(Path.GetFullPath(file)).AbsoluteUri) });
            return true;
        }

        /// <summary>Clears what a new start of the phone would not show.</summary>
        public static void Reset()
        {
            lock (dialogs)
                dialogs.Clear();
            lock (links)
                links.Clear();
            chooser = null;
        }
    }
}

namespace Android.Content
{
    public class Context
    {
        public const string AlarmService = "alarm";
        public const string NotificationService = "notification";

        static readonly Dictionary<string, object> services = new Dictionary<string, object>
        {
            [AlarmService] = new App.AlarmManager(),
            [NotificationService] = new App.NotificationManager()
        };

        public object GetSystemService(string name) => services.TryGetValue(name, out var service) ? service : null;
    }

    public class Intent
    {
        public const string ActionGetContent = "android.intent.action.GET_CONTENT";

        readonly Dictionary<string, string> extras = new Dictionary<string, string>();

        public Intent()
        {
        }

        public Intent(Context packageContext, Type type)
        {
            Component = type;
        }

        public string Action { get; private set; }
        public string Type { get; private set; }
        public Net.Uri Data { get; set; }
        internal Type Component { get; }
        internal Intent Chooser { get; private set; }
        internal string ChooserTitle { get; private set; }

        public Bundle Extras => extras.Count == 0 ? null : new Bundle(extras);

        public static Intent CreateChooser(Intent target, string title)
        {
            return new Intent { Chooser = target, ChooserTitle = title };
        }

        public Intent SetType(string type)
        {
            Type = type;
            return this;
        }

        public Intent SetAction(string action)
        {
            Action = action;
            return this;
        }

        public Intent PutExtra(string name, string value)
        {
            extras[name] = value;
            return this;
        }

        public string GetStringExtra(string name) => extras.TryGetValue(name, out var value) ? value : null;
    }

    public abstract class BroadcastReceiver
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BroadcastReceiverAttribute : Attribute
    {
        public string Label { get; set; }
        public bool Enabled { get; set; }
        public bool Exported { get; set; }
    }

    public class ContentResolver
    {
        public Stream OpenInputStream(Net.Uri uri)
        {
            if (uri.Scheme != "file")
                throw new FileNotFoundException("No content provider: " + uri);
            return File.OpenRead(uri.Path);
        }
    }
}

namespace Android.OS
{
    public class Bundle
    {
        readonly Dictionary<string, string> values;

        public Bundle()
        {
            values = new Dictionary<string, string>();
        }

        internal Bundle(IDictionary<string, string> values)
        {
            this.values = new Dictionary<string, string>(values);
        }
    }

    public enum BuildVersionCodes
    {
        O = 26,
        Q = 29,
        S = 31
    }

    public static class Build
    {
        public static class VERSION
        {
            public static BuildVersionCodes SdkInt => BuildVersionCodes.S;
        }
    }
}

namespace Android.Net
{
    public sealed class Uri
    {
        readonly System.Uri uri;

        Uri(System.Uri uri)
        {
            this.uri = uri;
        }

        public string Scheme => uri.Scheme;
        public string Path => uri.LocalPath;

        public static Uri Parse(string uriString) => new Uri(new System.Uri(uriString));

        public override string ToString() => uri.AbsoluteUri;
    }
}

namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        /// <summary>
        /// Would copy the resource ids of referenced libraries into the app's Resource class; the
        /// app's Android code uses no resource, so there is nothing to update.
        /// </summary>
        public static void UpdateIdValues()
        {
        }
    }
}

namespace Android
{
    public static class Resource
    {
        public static class Drawable
        {
            // android.R.drawable.ic_dialog_info, one of the system's own icons.
            public const int IcDialogInfo = 17301659;
        }
    }
}
