// The stand-in phone's system side: activities and services started and stopped, the window manager's overlay
// windows, dialogs, system prompts that wait for the user's answer, screen capture from a PNG the user gives, and
// the accessibility switch.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Content;
using Android.Views;

namespace StandIn
{
    public static partial class Phone
    {
        public const string ConsentExtra = "standin.screen_capture_consent";
        public static readonly List<Activity> Activities = new List<Activity>();
        public static readonly Dictionary<Type, Service> Services = new Dictionary<Type, Service>();
        public static readonly List<Dialog> Dialogs = new List<Dialog>();
        public static readonly List<(View Root, WindowManagerLayoutParams Params)> Windows = new List<(View, WindowManagerLayoutParams)>();
        public static readonly List<Android.AccessibilityServices.GestureDescription> Gestures = new List<Android.AccessibilityServices.GestureDescription>();
        public static readonly List<(string Kind, Action<int, Intent> Answer)> Prompts = new List<(string, Action<int, Intent>)>();
        public static bool OverlayPermission { get; set; }
        public static Android.AccessibilityServices.AccessibilityService AccessibilityService { get; private set; }
        public static string AccessibilityServiceName { get; private set; }
        private static readonly WindowManager windowManager = new WindowManager();
        private static readonly Android.Views.Accessibility.AccessibilityManager accessibilityManager = new Android.Views.Accessibility.AccessibilityManager();
        private static readonly Android.Media.Projection.MediaProjectionManager projectionManager = new Android.Media.Projection.MediaProjectionManager();

        public static Activity TopActivity => Activities.LastOrDefault();

        public static Java.Lang.Object GetSystemService(string name) => name switch
        {
            Context.WindowService => windowManager,
            Context.AccessibilityService => accessibilityManager,
            Context.MediaProjectionService => projectionManager,
            Context.NotificationService => new NotificationManager(),
            Context.InputService => new Android.Hardware.Input.InputManager(),
            _ => null,
        };

        /// <summary>Starts an activity of the given type on the looper: OnCreate, then OnResume; the one below pauses.</summary>
        public static Activity Launch(Type type, Intent intent = null)
        {
            var activity = (Activity)Activator.CreateInstance(type);
            activity.Intent = intent;
            Run(() =>
            {
                var below = TopActivity;
                if (below != null && !below.IsFinishing) Pause(below);
                Activities.Add(activity);
                activity.PerformCreate(null);
                if (!activity.IsFinishing) Resume(activity);
            });
            return activity;
        }

        internal static void Pause(Activity a)
        {
            a.PerformPause();
            (a as AndroidX.Fragment.App.FragmentActivity)?.SupportFragmentManager.DispatchPause();
        }

        internal static void Resume(Activity a)
        {
            a.PerformResume();
            (a as AndroidX.Fragment.App.FragmentActivity)?.SupportFragmentManager.DispatchResume();
        }

        public static void StartActivity(Context from, Intent intent)
        {
            if (intent == null) throw new Java.Lang.NullPointerException("Attempt to invoke virtual method on a null object reference");
            if (intent.Component != null) { Post(() => Launch(intent.Component, intent)); return; }
            // An implicit intent starts no activity here and never throws
            // ActivityNotFoundException as Android can; the main action and any other action only
            // leave a line in the record.
            if (intent.Action == Intent.ActionMain) { Record("started the app's main activity again"); return; }
            Record("system screen opened: " + intent.Action + (intent.Data != null ? " " + intent.Data : ""));
        }

        /// <summary>Finish: the activity is paused and destroyed after the current call; the one below resumes.</summary>
        public static void FinishActivity(Activity activity)
        {
            if (activity.IsFinishing) return;
            Post(() =>
            {
                if (!Activities.Contains(activity)) return;
                bool wasTop = TopActivity == activity;
                Pause(activity);
                activity.PerformDestroy();
                Activities.Remove(activity);
                if (wasTop && TopActivity != null) Resume(TopActivity);
            });
        }

        /// <summary>Recreate: a new instance of the activity's type takes its place.</summary>
        public static void RecreateActivity(Activity activity)
        {
            Post(() =>
            {
                if (!Activities.Contains(activity)) return;
                Pause(activity);
                activity.PerformDestroy();
                Activities.Remove(activity);
                // The new instance is created with no saved state and added at the top of the
                // stack, whereas Android's recreate hands the saved instance state to onCreate and
                // keeps the activity's place.
                Launch(activity.GetType(), activity.Intent);
            });
        }

        /// <summary>Creates the service on its first start (OnCreate), then runs OnStartCommand, on the looper.</summary>
        public static ComponentName StartService(Intent intent)
        {
            var type = intent.Component ?? throw new Java.Lang.IllegalArgumentException("Service Intent must be explicit");
            Post(() =>
            {
                if (!Services.TryGetValue(type, out var service))
                {
                    service = (Service)Activator.CreateInstance(type);
                    Services[type] = service;
                    service.OnCreate();
                }
                service.OnStartCommand(intent, 0, 1);
            });
            // Android returns the name of the started service; this stub returns an empty
            // ComponentName.
            return new ComponentName();
        }

        public static bool StopService(Intent intent) => StopService(intent.Component);

        public static bool StopService(Type type)
        {
            if (type == null) return false;
            Post(() =>
            {
                if (Services.Remove(type, out var service)) service.OnDestroy();
            });
            return Services.ContainsKey(type);
        }

        /// <summary>The user's switch for the app's accessibility service in the phone's settings.</summary>
        public static void SetAccessibility(bool on)
        {
            Run(() =>
            {
                if (on && AccessibilityService == null)
                {
                    var type = App.GetTypes().First(t => typeof(Android.AccessibilityServices.AccessibilityService).IsAssignableFrom(t) && !t.IsAbstract);
                    AccessibilityService = (Android.AccessibilityServices.AccessibilityService)Activator.CreateInstance(type);
                    AccessibilityServiceName = Java.Lang.Class.FromType(type).CanonicalName;
                    AccessibilityService.OnCreate();
                    AccessibilityService.Connect();
                }
                else if (!on && AccessibilityService != null)
                {
                    var s = AccessibilityService;
                    AccessibilityService = null;
                    AccessibilityServiceName = null;
                    s.OnDestroy();
                }
            });
        }

        public static void ShowDialog(Dialog d) { if (!Dialogs.Contains(d)) Dialogs.Add(d); }
        public static void DismissDialog(Dialog d) => Dialogs.Remove(d);

        /// <summary>An intent launched for a result: the overlay-permission and screen-capture screens are prompts
        /// that wait for `answer allow|deny`; anything else comes back cancelled.</summary>
        public static void LaunchForResult(Intent intent, Action<int, Intent> onResult)
        {
            string kind = intent.Action switch
            {
                Android.Provider.Settings.ActionManageOverlayPermission => "overlay permission",
                Android.Media.Projection.MediaProjectionManager.ActionScreenCapture => "screen capture",
                _ => null,
            };
            if (kind == null) { Post(() => onResult(0, null)); return; }
            Prompts.Add((kind, onResult));
            Record("prompt: " + kind + " (answer allow|deny)");
        }

        /// <summary>The user's answer to the oldest open prompt.</summary>
        public static void Answer(bool allow)
        {
            Run(() =>
            {
                if (Prompts.Count == 0) throw new InvalidOperationException("no prompt is open");
                var (kind, onResult) = Prompts[0];
                Prompts.RemoveAt(0);
                if (kind == "overlay permission")
                {
                    if (allow) OverlayPermission = true;
                    onResult(allow ? -1 : 0, null);
                }
                else onResult(allow ? -1 : 0, allow ? new Intent(Android.Media.Projection.MediaProjectionManager.ActionScreenCapture).PutExtra(ConsentExtra, true) : null);
            });
        }

        /// <summary>What the display shows (a PNG the user gives); its size is the display size. Null: a blank screen.</summary>
        public static Android.Graphics.Bitmap Screen { get; private set; }

        public static void SetScreen(Android.Graphics.Bitmap screen)
        {
            Screen = screen;
            DisplayWidth = screen.Width;
            DisplayHeight = screen.Height;
        }

        internal static Android.Media.Image CaptureScreen(int width, int height)
        {
            // The row stride always exceeds width*4 by 16 bytes here (1080 wide gives 4336), while
            // on Android the padding depends on the device and may be zero.
            const int padding = 16;
            int rowStride = width * 4 + padding;
            var bytes = new byte[rowStride * height];
            var screen = Screen;
            if (screen != null)
            {
                int w = Math.Min(width, screen.Width), h = Math.Min(height, screen.Height);
                var pixels = new int[w * h];
                screen.GetPixels(pixels, 0, w, 0, 0, w, h);
                for (int y = 0; y < h; y++)
                    for (int x = 0; x < w; x++)
                    {
                        int c = pixels[y * w + x], o = y * rowStride + x * 4;
                        bytes[o] = (byte)(c >> 16); bytes[o + 1] = (byte)(c >> 8); bytes[o + 2] = (byte)c; bytes[o + 3] = (byte)(c >> 24);
                    }
            }
            return new Android.Media.Image(width, height, bytes, rowStride);
        }

        private sealed class WindowManager : Java.Lang.Object, IWindowManager
        {
            public Display DefaultDisplay { get; } = new Display();
            public WindowMetrics CurrentWindowMetrics => new WindowMetrics();

            public void AddView(View view, ViewGroup.LayoutParams p)
            {
                // Android throws WindowManager.BadTokenException, a subclass of RuntimeException,
                // for a denied overlay; this stub throws a plain RuntimeException, so a catch of
                // BadTokenException would miss it.
                if (!OverlayPermission && p is WindowManagerLayoutParams wp && wp.Type == WindowManagerTypes.ApplicationOverlay)
                    throw new Java.Lang.RuntimeException("permission denied for window type " + (int)wp.Type);
                if (Windows.Any(w => w.Root == view)) throw new Java.Lang.IllegalStateException("View has already been added to the window manager.");
                Windows.Add((view, (WindowManagerLayoutParams)p));
                LayOut(view, p);
            }

            public void UpdateViewLayout(View view, ViewGroup.LayoutParams p)
            {
                int i = Windows.FindIndex(w => w.Root == view);
                if (i < 0) throw new Java.Lang.IllegalArgumentException("View not attached to window manager");
                Windows[i] = (view, (WindowManagerLayoutParams)p);
                LayOut(view, p);
            }

            public void RemoveView(View view)
            {
                int i = Windows.FindIndex(w => w.Root == view);
                if (i < 0) throw new Java.Lang.IllegalArgumentException("View not attached to window manager");
                Windows.RemoveAt(i);
            }

            private static void LayOut(View root, ViewGroup.LayoutParams p)
            {
                // A size of 0 or below, which takes in MATCH_PARENT (-1) and WRAP_CONTENT (-2),
                // becomes the whole display, so a wrap-content overlay is measured at full screen
                // where Android would size it to its content.
                int w = p.Width > 0 ? p.Width : DisplayWidth, h = p.Height > 0 ? p.Height : DisplayHeight;
                root.Measure(w, h);
            }
        }
    }
}

namespace StandIn
{
    public static partial class Phone
    {
        /// <summary>A new phone for the next run (a test): no activity, service, window, dialog, prompt or pending post, a fresh data folder.</summary>
        public static void Reset(string dataDir)
        {
            Idle();
            Run(() =>
            {
                foreach (var s in Services.Values.ToList()) { try { s.OnDestroy(); } catch (Exception) { } }
                foreach (var a in Activities.ToList()) { try { a.PerformDestroy(); } catch (Exception) { } }
                Services.Clear(); Activities.Clear(); Windows.Clear(); Dialogs.Clear(); Prompts.Clear(); Gestures.Clear();
                lock (Toasts) Toasts.Clear();
                TakeRecord();
                if (AccessibilityService != null) SetAccessibility(false);
                OverlayPermission = false;
                Screen = null;
                DisplayWidth = 1080; DisplayHeight = 2400;
                LastCrash = null;
            });
            Idle();
            NewGeneration();
            DataDir = dataDir;
            SharedPreferencesFile.Reset();
        }
    }
}
