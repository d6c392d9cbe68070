// Stand-in for the system services and settings of Android that the app reaches: Settings (overlay permission and
// the accessibility switch, both the user's answers on the stand-in phone), the accessibility service and manager,
// screen capture (MediaProjection, VirtualDisplay, ImageReader handing over the display's current image as RGBA
// planes), the input manager, TextUtils, and namespaces that src imports with no type used.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Views.Accessibility;

namespace Android { public sealed class Manifest { public sealed class Permission { } } }
namespace Android.Annotations { public sealed class IntDefAttribute : Attribute { } }
namespace Android.Database { public interface ICursor { } }
namespace Android.InputMethodServices { public class InputMethodService { } }
namespace Android.Preferences { public static class PreferenceActivityPlaceholder { } }
namespace Android.Renderscripts { public sealed class Sampler { } }
namespace Android.Text.Method { public interface ITransformationMethod { } }
namespace Android.Text.Style { public class CharacterStyle { } }
namespace Android.Views.Animations { public class Animation { } }
namespace Android.Window { public interface IOnBackInvokedCallback { } }
namespace Android.Icu.Text { public sealed class CaseMap { } public sealed class ListFormatter { } }
namespace Microsoft.Maui.ApplicationModel
{
    public static class Platform
    {
        public static void Init(Android.App.Activity activity, Bundle bundle) { }
    }
}

namespace Android.Text
{
    public static class TextUtils
    {
        public class SimpleStringSplitter : Java.Lang.Object
        {
            private readonly char delimiter;
            private string text = "";
            private int position;
            public SimpleStringSplitter(char delimiter) { this.delimiter = delimiter; }
            public void SetString(string s) { text = s ?? ""; position = 0; }
            public bool HasNext => position < text.Length;
            public string Next()
            {
                int end = text.IndexOf(delimiter, position);
                if (end < 0) end = text.Length;
                string part = text.Substring(position, end - position);
                position = end + 1;
                return part;
            }
        }
    }
}

namespace Android.Provider
{
    public class Settings
    {
        public const string ActionAccessibilitySettings = "android.settings.ACCESSIBILITY_SETTINGS";
        public const string ActionManageOverlayPermission = "android.settings.action.MANAGE_OVERLAY_PERMISSION";

        public static bool CanDrawOverlays(Context context) => StandIn.Phone.OverlayPermission;

        public class SettingNotFoundException : Java.Lang.Exception
        {
            public SettingNotFoundException(string name) : base(name) { }
        }

        public static class Secure
        {
            public const string AccessibilityEnabled = "accessibility_enabled";
            public const string EnabledAccessibilityServices = "enabled_accessibility_services";

            public static int GetInt(ContentResolver cr, string name) => name switch
            {
                AccessibilityEnabled => StandIn.Phone.AccessibilityServiceName != null ? 1 : 0,
                _ => throw new SettingNotFoundException(name),
            };

            public static string GetString(ContentResolver cr, string name) =>
                name == EnabledAccessibilityServices && StandIn.Phone.AccessibilityServiceName != null
                    ? StandIn.Phone.PackageName + "/" + StandIn.Phone.AccessibilityServiceName : null;
        }
    }
}

namespace Android.Views.Accessibility
{
    public enum EventTypes
    {
        ViewClicked = 1, ViewLongClicked = 2, ViewSelected = 4, ViewFocused = 8, ViewTextChanged = 16, WindowStateChanged = 32,
        NotificationStateChanged = 64, ViewHoverEnter = 128, ViewHoverExit = 256, TouchExplorationGestureStart = 512,
        TouchExplorationGestureEnd = 1024, WindowContentChanged = 2048, ViewScrolled = 4096, ViewTextSelectionChanged = 8192,
        Announcement = 16384, ViewAccessibilityFocused = 32768, ViewAccessibilityFocusCleared = 65536,
        ViewTextTraversedAtMovementGranularity = 131072, GestureDetectionStart = 262144, GestureDetectionEnd = 524288,
        TouchInteractionStart = 1048576, TouchInteractionEnd = 2097152,
    }

    public class AccessibilityEvent : Java.Lang.Object
    {
        public AccessibilityEvent() { }
        public static AccessibilityEvent Obtain() => new AccessibilityEvent();
        public EventTypes EventType { get; set; }
        public string PackageName { get; set; }
    }

    /// <summary>Enabled while the user's switch for the app's service is on; events go to the service on the looper.</summary>
    public class AccessibilityManager : Java.Lang.Object
    {
        public bool IsEnabled => StandIn.Phone.AccessibilityService != null;

        public void SendAccessibilityEvent(AccessibilityEvent e)
        {
            var service = StandIn.Phone.AccessibilityService ?? throw new Java.Lang.IllegalStateException("Accessibility off. Did you forget to check that?");
            StandIn.Phone.Post(() => service.DeliverEvent(e));
        }
    }
}

namespace Android.AccessibilityServices
{
    public class AccessibilityServiceInfo : Java.Lang.Object { }

    public abstract class AccessibilityService : Android.App.Service
    {
        protected virtual void OnServiceConnected() { }
        public abstract void OnAccessibilityEvent(AccessibilityEvent e);
        public abstract void OnInterrupt();
        public override IBinder OnBind(Intent intent) => null;
        internal void Connect() => OnServiceConnected();
        internal void DeliverEvent(AccessibilityEvent e) => OnAccessibilityEvent(e);

        /// <summary>Prints each stroke, and reports the gesture completed on the looper once its strokes are over.</summary>
        public bool DispatchGesture(GestureDescription gesture, GestureResultCallback callback, Handler handler)
        {
            long end = 0;
            for (int i = 0; i < gesture.StrokeCount; i++)
            {
                var s = gesture.GetStroke(i);
                StandIn.Phone.Record("gesture stroke " + s);
                end = Math.Max(end, s.StartTime + s.Duration);
            }
            StandIn.Phone.Gestures.Add(gesture);
            if (callback != null) StandIn.Phone.PostDelayed(() => callback.OnCompleted(gesture), end);
            return true;
        }

        public class GestureResultCallback : Java.Lang.Object
        {
            public virtual void OnCompleted(GestureDescription gestureDescription) { }
            public virtual void OnCancelled(GestureDescription gestureDescription) { }
        }
    }

    public sealed class GestureDescription : Java.Lang.Object
    {
        private readonly List<StrokeDescription> strokes;
        private GestureDescription(List<StrokeDescription> strokes) { this.strokes = strokes; }
        public int StrokeCount => strokes.Count;
        public StrokeDescription GetStroke(int index) => strokes[index];

        public class Builder : Java.Lang.Object
        {
            private readonly List<StrokeDescription> strokes = new List<StrokeDescription>();
            public Builder AddStroke(StrokeDescription strokeDescription) { strokes.Add(strokeDescription); return this; }
            public GestureDescription Build() => new GestureDescription(strokes.ToList());
        }

        public class StrokeDescription : Java.Lang.Object
        {
            public StrokeDescription(Path path, long startTime, long duration) : this(path, startTime, duration, false) { }
            public StrokeDescription(Path path, long startTime, long duration, bool willContinue)
            {
                Path = path; StartTime = startTime; Duration = duration; WillContinue = willContinue;
            }
            public Path Path { get; }
            public long StartTime { get; }
            public long Duration { get; }
            public bool WillContinue { get; }
            public StrokeDescription ContinueStroke(Path path, long startTime, long duration, bool willContinue) =>
                new StrokeDescription(path, startTime, duration, willContinue);
            public override string ToString() =>
                "[" + string.Join(" ", Path.Points.Select(p => "(" + p.X + "," + p.Y + ")")) + "] start=" + StartTime + " duration=" + Duration + " willContinue=" + WillContinue.ToString().ToLowerInvariant();
        }
    }
}

namespace Android.Hardware.Input
{
    public class InputManager : Java.Lang.Object
    {
        public float MaximumObscuringOpacityForTouch => 0.8f;
    }
}

namespace Android.Hardware.Display
{
    public class VirtualDisplay : Java.Lang.Object
    {
        internal Android.Media.ImageReader Reader;
        public void Release() { if (Reader != null) Reader.Display = null; Reader = null; }

        public abstract class Callback : Java.Lang.Object { }
    }
}

namespace Android.Media
{
    public enum CamcorderQuality { Low = 0, High = 1 }

    /// <summary>An image of the display as one RGBA plane; rows are padded, as on many devices.</summary>
    public class Image : Java.Lang.Object
    {
        private readonly Plane[] planes;
        internal Image(int width, int height, byte[] rgba, int rowStride) { Width = width; Height = height; planes = new[] { new Plane(rgba, rowStride) }; }
        public int Width { get; }
        public int Height { get; }
        public Plane[] GetPlanes() => planes;
        public void Close() { }

        public class Plane : Java.Lang.Object
        {
            internal Plane(byte[] rgba, int rowStride) { Buffer = Java.Nio.ByteBuffer.Wrap(rgba); RowStride = rowStride; }
            public int PixelStride => 4;
            public int RowStride { get; }
            public Java.Nio.ByteBuffer Buffer { get; }
        }
    }

    public class ImageReader : Java.Lang.Object
    {
        internal Android.Hardware.Display.VirtualDisplay Display;
        private ImageReader(int width, int height) { Width = width; Height = height; }
        public int Width { get; }
        public int Height { get; }
        public Surface Surface { get; } = new Surface();
        internal static readonly Dictionary<Surface, ImageReader> bySurface = new Dictionary<Surface, ImageReader>();

        public static ImageReader NewInstance(int width, int height, ImageFormatType format, int maxImages)
        {
            if (width <= 0 || height <= 0) throw new Java.Lang.IllegalArgumentException("The image dimensions must be positive");
            var reader = new ImageReader(width, height);
            lock (bySurface) bySurface[reader.Surface] = reader;
            return reader;
        }

        /// <summary>The display's current image, while a virtual display draws into this reader; else null.</summary>
        public Image AcquireLatestImage() => Display == null ? null : StandIn.Phone.CaptureScreen(Width, Height);

        public void Close() { Display = null; }
    }
}

namespace Android.Media.Projection
{
    public class MediaProjectionManager : Java.Lang.Object
    {
        public const string ActionScreenCapture = "android.media.projection.action.SCREEN_CAPTURE";
        public Intent CreateScreenCaptureIntent() => new Intent(ActionScreenCapture);

        /// <summary>A projection for the consent that the user granted through the screen-capture prompt.</summary>
        public MediaProjection GetMediaProjection(int resultCode, Intent resultData) =>
            resultCode == -1 && resultData != null && resultData.GetBooleanExtra(StandIn.Phone.ConsentExtra, false) ? new MediaProjection() : null;
    }

    public class MediaProjection : Java.Lang.Object
    {
        private Callback callback;
        private readonly List<Android.Hardware.Display.VirtualDisplay> displays = new List<Android.Hardware.Display.VirtualDisplay>();

        public void RegisterCallback(Callback callback, Handler handler) { this.callback = callback; }

        public Android.Hardware.Display.VirtualDisplay CreateVirtualDisplay(string name, int width, int height, int dpi, DisplayFlags flags,
            Surface surface, Android.Hardware.Display.VirtualDisplay.Callback callback, Handler handler)
        {
            if (this.callback == null) throw new Java.Lang.IllegalStateException("Must register a callback before starting capture");
            var display = new Android.Hardware.Display.VirtualDisplay();
            lock (Android.Media.ImageReader.bySurface)
            {
                if (surface != null && Android.Media.ImageReader.bySurface.TryGetValue(surface, out var reader)) { display.Reader = reader; reader.Display = display; }
            }
            displays.Add(display);
            return display;
        }

        public void Stop()
        {
            foreach (var d in displays) d.Release();
            displays.Clear();
            var cb = callback;
            if (cb != null) StandIn.Phone.Post(cb.OnStop);
        }

        public abstract class Callback : Java.Lang.Object
        {
            public virtual void OnStop() { }
        }
    }
}
