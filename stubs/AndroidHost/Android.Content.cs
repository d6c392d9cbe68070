// Stand-in for Android.Content, Android.Content.PM and Android.Content.Res: contexts, intents, shared preferences
// kept in files in the phone's data folder, and resources read from the app's res/ folder.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.OS;

namespace Android.Content
{
    public enum FileCreationMode { Private = 0 }

    [Flags]
    public enum ActivityFlags { NewTask = 0x10000000 }

    public abstract class Context : Java.Lang.Object
    {
        public const string AccessibilityService = "accessibility";
        public const string WindowService = "window";
        public const string NotificationService = "notification";
        public const string MediaProjectionService = "media_projection";
        public const string InputService = "input";

        /// <summary>
        /// Every context returns the same shared Application, rather than the application that owns
        /// it.
        /// </summary>
        public virtual Context ApplicationContext => Android.App.Application.Context;
        public virtual string PackageName => StandIn.Phone.PackageName;
        public Res.Resources Resources => Res.Resources.Instance;
        public PM.PackageManager PackageManager => PM.PackageManager.Instance;
        public ContentResolver ContentResolver => ContentResolver.Instance;
        public Res.AssetManager Assets => Res.AssetManager.Instance;
        public Java.IO.File FilesDir => StandIn.Phone.FilesDir;

        public string GetString(int resId) => Resources.GetString(resId);
        public ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode) => StandIn.SharedPreferencesFile.Get(name);
        /// <summary>
        /// The id is ignored and an empty drawable comes back, whereas Android loads the resource
        /// or throws NotFoundException.
        /// </summary>
        public Android.Graphics.Drawables.Drawable GetDrawable(int resId) => new Android.Graphics.Drawables.Drawable();
        public virtual Java.Lang.Object GetSystemService(string name) => StandIn.Phone.GetSystemService(name);
        public virtual void StartActivity(Intent intent) => StandIn.Phone.StartActivity(this, intent);
        public virtual ComponentName StartForegroundService(Intent service) => StandIn.Phone.StartService(service);
        public virtual ComponentName StartService(Intent service) => StandIn.Phone.StartService(service);
        public virtual bool StopService(Intent service) => StandIn.Phone.StopService(service);
    }

    public class ContextWrapper : Context
    {
        /// <summary>
        /// The base context is dropped, so nothing is delegated to it; every call goes to the
        /// shared phone state instead.
        /// </summary>
        public ContextWrapper(Context baseContext) { }
    }

    public class ComponentName : Java.Lang.Object { }

    public sealed class ContentResolver : Java.Lang.Object
    {
        internal static readonly ContentResolver Instance = new ContentResolver();
    }

    public class DialogClickEventArgs : EventArgs { }

    public interface IDialogInterface : Android.Runtime.IJavaObject
    {
        void Dismiss();
    }

    public class Intent : Java.Lang.Object, IParcelable
    {
        public const string ActionMain = "android.intent.action.MAIN";
        public Type Component { get; }
        public string Action { get; }
        public Android.Net.Uri Data { get; }
        public ActivityFlags Flags { get; private set; }
        private readonly Dictionary<string, object> extras = new Dictionary<string, object>();

        /// <summary>
        /// The package context is ignored, and the component is kept as a .NET type rather than a
        /// ComponentName.
        /// </summary>
        public Intent(Context packageContext, Type type) { Component = type; }
        public Intent(string action) { Action = action; }
        public Intent(string action, Android.Net.Uri uri) { Action = action; Data = uri; }

        public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }
        public Intent PutExtra(string name, string value) { extras[name] = value; return this; }
        public Intent PutExtra(string name, int value) { extras[name] = value; return this; }
        public Intent PutExtra(string name, bool value) { extras[name] = value; return this; }
        public Intent PutExtra(string name, IParcelable value) { extras[name] = value; return this; }
        public string GetStringExtra(string name) => extras.TryGetValue(name, out var v) ? v as string : null;
        public int GetIntExtra(string name, int defaultValue) => extras.TryGetValue(name, out var v) && v is int i ? i : defaultValue;
        public bool GetBooleanExtra(string name, bool defaultValue) => extras.TryGetValue(name, out var v) && v is bool b ? b : defaultValue;
        public IParcelable GetParcelableExtra(string name) => extras.TryGetValue(name, out var v) ? v as IParcelable : null;
        public Java.Lang.Object GetParcelableExtra(string name, Java.Lang.Class clazz) => GetParcelableExtra(name) as Java.Lang.Object;
    }

    public interface ISharedPreferences : Android.Runtime.IJavaObject
    {
        string GetString(string key, string defValue);
        int GetInt(string key, int defValue);
        bool GetBoolean(string key, bool defValue);
        bool Contains(string key);
        ISharedPreferencesEditor Edit();
        void RegisterOnSharedPreferenceChangeListener(ISharedPreferencesOnSharedPreferenceChangeListener listener);
        void UnregisterOnSharedPreferenceChangeListener(ISharedPreferencesOnSharedPreferenceChangeListener listener);
    }

    public interface ISharedPreferencesEditor : Android.Runtime.IJavaObject
    {
        ISharedPreferencesEditor PutString(string key, string value);
        ISharedPreferencesEditor PutInt(string key, int value);
        ISharedPreferencesEditor PutBoolean(string key, bool value);
        bool Commit();
    }

    public interface ISharedPreferencesOnSharedPreferenceChangeListener : Android.Runtime.IJavaObject
    {
        void OnSharedPreferenceChanged(ISharedPreferences sharedPreferences, string key);
    }
}

namespace Android.Content.PM
{
    public class PackageInfo : Java.Lang.Object
    {
        public string VersionName { get; internal set; }
        public string PackageName { get; internal set; }
    }

    public enum ForegroundService { TypeMediaProjection = 32 }

    public class PackageManager : Java.Lang.Object
    {
        internal static readonly PackageManager Instance = new PackageManager();

        public class NameNotFoundException : Java.Lang.Exception
        {
            public NameNotFoundException(string name) : base(name) { }
        }

        public sealed class PackageInfoFlags : Java.Lang.Object
        {
            internal long Value;
            public static PackageInfoFlags Of(long value) => new PackageInfoFlags { Value = value };
        }

        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags) => GetPackageInfo(packageName, (int)flags.Value);

        /// <summary>
        /// The flags are ignored, and only this app's own package is found; Android returns info
        /// for any installed package.
        /// </summary>
        public PackageInfo GetPackageInfo(string packageName, int flags)
        {
            if (packageName != StandIn.Phone.PackageName) throw new NameNotFoundException(packageName);
            return new PackageInfo { PackageName = packageName, VersionName = StandIn.Phone.VersionName };
        }

        /// <summary>Only this app is installed on the stand-in phone, and it has no launchable entry for another package.</summary>
        public Intent GetLaunchIntentForPackage(string packageName) =>
            packageName == StandIn.Phone.PackageName ? new Intent(Intent.ActionMain) : null;
    }
}
