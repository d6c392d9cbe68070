// Stand-in for Android.App: activities and services as the stand-in phone runs them, the application context,
// notifications (recorded, inert) and the component attributes.
using System;
using Android.Content;
using Android.OS;
using Android.Views;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
        public string Name { get; set; }
    }

    public class Application : ContextWrapper
    {
        public Application() : base(null) { }
        /// <summary>
        /// One Application made here serves as the application context everywhere, and every
        /// Context's ApplicationContext returns it.
        /// </summary>
        public static Context Context { get; } = new Application();
        public override Context ApplicationContext => this;
    }

    public class Activity : ContextWrapper
    {
        public Activity() : base(null) { }
        internal View contentView;
        public int ThemeResId { get; private set; }
        public bool IsFinishing { get; private set; }
        public bool IsDestroyed { get; private set; }
        public Intent Intent { get; set; }
        public IWindowManager WindowManager => (IWindowManager)GetSystemService(WindowService);

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnDestroy() { }

        public virtual void SetTheme(int resId) { ThemeResId = resId; }
        public void SetContentView(int layoutResId) { contentView = LayoutInflater.From(this).Inflate(layoutResId, null); }
        public View FindViewById(int id) => contentView?.FindViewById(id);
        public T FindViewById<T>(int id) where T : View => contentView?.FindViewById<T>(id);
        public View ContentView => contentView;

        public void Finish() => StandIn.Phone.FinishActivity(this);
        public void FinishAndRemoveTask() => StandIn.Phone.FinishActivity(this);
        public virtual void Recreate() => StandIn.Phone.RecreateActivity(this);

        internal void PerformCreate(Bundle state) => OnCreate(state);
        internal void PerformResume() => OnResume();
        internal void PerformPause() => OnPause();
        /// <summary>
        /// IsFinishing turns true on every destroy, including a recreate, whereas Android reports
        /// it only after Finish has been called.
        /// </summary>
        internal void PerformDestroy() { IsFinishing = true; OnDestroy(); IsDestroyed = true; }
    }

    public enum StartCommandFlags { Redelivery = 1, Retry = 2 }

    public enum StartCommandResult { StickyCompatibility = 0, Sticky = 1, NotSticky = 2, RedeliverIntent = 3 }

    public abstract class Service : ContextWrapper
    {
        protected Service() : base(null) { }
        public virtual void OnCreate() { }
        public virtual StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId) => StartCommandResult.Sticky;
        public virtual void OnDestroy() { }
        public abstract IBinder OnBind(Intent intent);
        public void StopSelf() => StandIn.Phone.StopService(GetType());
        /// <summary>
        /// Only records the notification; nothing is posted and the service is not promoted as
        /// Android does.
        /// </summary>
        public void StartForeground(int id, Notification notification) => StandIn.Phone.Record("foreground notification " + id + ": " + notification);
        /// <summary>
        /// The foreground service type is dropped.
        /// </summary>
        public void StartForeground(int id, Notification notification, Android.Content.PM.ForegroundService type) => StartForeground(id, notification);
    }

    public class Notification : Java.Lang.Object
    {
        internal string title, text;
        public override string ToString() => title + " / " + text;

        public class Builder : Java.Lang.Object
        {
            private readonly Notification n = new Notification();
            /// <summary>
            /// The channel id is ignored, so a missing channel is never noticed.
            /// </summary>
            public Builder(Context context, string channelId) { }
            public Builder SetContentTitle(string title) { n.title = title; return this; }
            public Builder SetContentText(string text) { n.text = text; return this; }
            /// <summary>
            /// Auto-cancel, the content intent and the time are discarded; only title and text are
            /// kept.
            /// </summary>
            public Builder SetAutoCancel(bool autoCancel) => this;
            public Builder SetContentIntent(PendingIntent intent) => this;
            public Builder SetWhen(long when) => this;
                public Notification Build() => n;
        }
    }

    public enum NotificationImportance { None = 0, Min = 1, Low = 2, Default = 3, High = 4 }

    public class NotificationChannel : Java.Lang.Object
    {
        public NotificationChannel(string id, string name, NotificationImportance importance) { }
        /// <summary>
        /// Sound and vibration settings are discarded.
        /// </summary>
        public void SetSound(Android.Net.Uri sound, Android.Media.AudioAttributes audioAttributes) { }
        public void EnableVibration(bool vibration) { }
    }

    public class NotificationManager : Java.Lang.Object
    {
        /// <summary>
        /// No channel is registered.
        /// </summary>
        public void CreateNotificationChannel(NotificationChannel channel) { }
    }

    [Flags]
    public enum PendingIntentFlags { Immutable = 0x04000000, UpdateCurrent = 0x08000000 }

    public class PendingIntent : Java.Lang.Object
    {
        /// <summary>
        /// Every argument is ignored, so the result carries no intent and launches nothing.
        /// </summary>
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent();
    }

    public class Dialog : Java.Lang.Object, IDialogInterface
    {
        private readonly Context context;
        public Dialog(Context context) { this.context = context; }
        public View ContentView { get; private set; }
        public bool IsShowing { get; private set; }
        public Android.Views.Window Window { get; } = new Android.Views.Window();
        public void SetContentView(int layoutResId) { ContentView = LayoutInflater.From(context).Inflate(layoutResId, null); }
        public T FindViewById<T>(int id) where T : View => ContentView?.FindViewById<T>(id);
        public virtual void Show() { IsShowing = true; StandIn.Phone.ShowDialog(this); }
        public virtual void Dismiss() { IsShowing = false; StandIn.Phone.DismissDialog(this); }
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        private readonly string text;
        private Uri(string text) { this.text = text; }
        public static Uri Parse(string uriString) => new Uri(uriString);
        public override string ToString() => text;
    }
}

namespace Android.Media
{
    public class AudioAttributes : Java.Lang.Object { }
}
