// Stand-in for Android.Views: views as a tree built from the layout XML, with Android's visibility, click, touch and
// main-thread rules; the layout inflater; the window manager of the stand-in phone; motion events; display metrics.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Util;

namespace Android.Views
{
    public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }

    [Flags]
    public enum GravityFlags
    {
        NoGravity = 0, CenterHorizontal = 1, Left = 3, Right = 5, CenterVertical = 16, Center = 17,
        Top = 0x30, Bottom = 0x50, Start = 0x800003, End = 0x800005,
    }

    [Flags]
    public enum DisplayFlags { None = 0, Presentation = 8, Round = 16 }

    public enum MotionEventActions { Down = 0, Up = 1, Move = 2, Cancel = 3, Outside = 4 }

    public sealed class MotionEvent : Java.Lang.Object
    {
        public MotionEvent(MotionEventActions action, float rawX, float rawY, float x, float y) { Action = action; RawX = rawX; RawY = rawY; X = x; Y = y; }
        public MotionEventActions Action { get; }
        public MotionEventActions ActionMasked => Action;
        public float RawX { get; }
        public float RawY { get; }
        public float X { get; }
        public float Y { get; }
    }

    public interface IMenuItem : Android.Runtime.IJavaObject
    {
        int ItemId { get; }
        string TitleFormatted { get; }
    }

    public class View : Java.Lang.Object
    {
        public View(Context context) { Context = context; }
        public View(Context context, IAttributeSet attrs) : this(context) { StandIn.ViewAttributes.Apply(this, attrs); }

        public Context Context { get; }
        public int Id { get; set; } = -1;
        /// <summary>The layout this view is the root of (the phone names windows by it).</summary>
        public string LayoutName { get; internal set; }
        public ViewGroup Parent { get; internal set; }

        private ViewStates visibility = ViewStates.Visible;
        public virtual ViewStates Visibility { get => visibility; set => visibility = value; }
        public virtual bool Enabled { get; set; } = true;
        public float Alpha { get; set; } = 1f;
        public Android.Graphics.Drawables.Drawable Background { get; set; }

        public int Left { get; private set; }
        public int Top { get; private set; }
        public int Right { get; private set; }
        public int Bottom { get; private set; }
        public int Width => Right - Left;
        public int Height => Bottom - Top;
        public int MeasuredWidth { get; private set; }
        public int MeasuredHeight { get; private set; }

        public event EventHandler Click;
        public event EventHandler<LongClickEventArgs> LongClick;
        public event EventHandler<TouchEventArgs> Touch;

        public View FindViewById(int id) => FindViewTraversal(id);
        public T FindViewById<T>(int id) where T : View => FindViewTraversal(id) as T;
        internal virtual View FindViewTraversal(int id) => Id == id ? this : null;
        internal virtual IEnumerable<View> Children => Enumerable.Empty<View>();

        public void SetBackgroundColor(Color color) { }
        public void SetBackgroundResource(int resId) { Background = new Android.Graphics.Drawables.Drawable(); }
        public void SetBackgroundDrawable(Android.Graphics.Drawables.Drawable d) { Background = d; }

        public bool Post(Action action) { StandIn.Phone.Post(action); return true; }
        public bool PostDelayed(Action action, long delayMillis) { StandIn.Phone.PostDelayed(action, delayMillis); return true; }
        public bool Post(Java.Lang.IRunnable action) { StandIn.Phone.Post(action.Run); return true; }

        /// <summary>Asks for a redraw: the stand-in draws the view's OnDraw into a recording Canvas on the looper.</summary>
        public void PostInvalidate() { StandIn.Phone.Post(Draw); }
        public void SetWillNotDraw(bool willNotDraw) { }
        public Canvas LastDrawing { get; private set; }
        internal void Draw() { var c = new Canvas(); OnDraw(c); LastDrawing = c; }

        protected virtual void OnDraw(Canvas canvas) { }
        protected virtual void OnMeasure(int widthMeasureSpec, int heightMeasureSpec) { SetMeasuredDimension(widthMeasureSpec & MeasureSpecSizeMask, heightMeasureSpec & MeasureSpecSizeMask); }
        protected void SetMeasuredDimension(int measuredWidth, int measuredHeight) { MeasuredWidth = measuredWidth; MeasuredHeight = measuredHeight; }
        internal const int MeasureSpecSizeMask = 0x3fffffff;

        /// <summary>Measures and lays the view out at the given size (the root of a window or activity).</summary>
        public void Layout(int l, int t, int r, int b)
        {
            Left = l; Top = t; Right = r; Bottom = b;
            foreach (var child in Children) child.Layout(0, 0, Width, Height);
        }

        internal void Measure(int width, int height)
        {
            OnMeasure(width | 0x40000000, height | 0x40000000);
            Layout(0, 0, MeasuredWidth, MeasuredHeight);
        }

        /// <summary>Android's rule for a view in a window or an activity: only the main thread may change it.</summary>
        internal void CheckThread()
        {
            var root = this;
            while (root.Parent != null) root = root.Parent;
            if (!StandIn.Phone.IsLooperThread && (StandIn.Phone.Windows.FindIndex(w => w.Root == root) >= 0 || StandIn.Phone.Activities.FindIndex(a => a.ContentView == root) >= 0))
                throw new Java.Lang.RuntimeException("Only the original thread that created a view hierarchy can touch its views.");
        }

        /// <summary>True when this view and every ancestor are visible (an invisible or gone view takes no touch).</summary>
        public bool IsShown => Visibility == ViewStates.Visible && (Parent == null || Parent.IsShown);

        public virtual bool PerformClick()
        {
            if (Click == null) return false;
            Click(this, EventArgs.Empty);
            return true;
        }

        public bool PerformLongClick()
        {
            if (LongClick == null) return false;
            LongClick(this, new LongClickEventArgs(true));
            return true;
        }

        public bool DispatchTouch(MotionEvent e)
        {
            if (Touch == null) return false;
            var args = new TouchEventArgs(true, e);
            Touch(this, args);
            return args.Handled;
        }

        public class LongClickEventArgs : EventArgs
        {
            public LongClickEventArgs(bool handled) { Handled = handled; }
            public bool Handled { get; set; }
        }

        public class TouchEventArgs : EventArgs
        {
            public TouchEventArgs(bool handled, MotionEvent e) { Handled = handled; Event = e; }
            public bool Handled { get; set; }
            public MotionEvent Event { get; }
        }

        public interface IOnTouchListener : Android.Runtime.IJavaObject
        {
            bool OnTouch(View v, MotionEvent e);
        }

        public static class MeasureSpec
        {
            public static int MakeMeasureSpec(int size, MeasureSpecMode mode) => (size & MeasureSpecSizeMask) | (int)mode;
            public static MeasureSpecMode GetMode(int measureSpec) => (MeasureSpecMode)(measureSpec & ~MeasureSpecSizeMask);
        }
    }

    public enum MeasureSpecMode { Unspecified = 0, Exactly = 0x40000000, AtMost = int.MinValue }

    public class ViewGroup : View
    {
        private readonly List<View> children = new List<View>();
        public ViewGroup(Context context) : base(context) { }
        public ViewGroup(Context context, IAttributeSet attrs) : base(context, attrs) { }

        internal override IEnumerable<View> Children => children;

        public virtual void AddView(View child)
        {
            child.Parent?.RemoveView(child);
            children.Add(child);
            child.Parent = this;
            if (Width > 0) child.Layout(0, 0, Width, Height);
        }

        public void AddView(View child, LayoutParams lp) { AddView(child); }
        public void RemoveView(View child) { if (children.Remove(child)) child.Parent = null; }
        public void RemoveAllViews() { foreach (var c in children) c.Parent = null; children.Clear(); }

        internal override View FindViewTraversal(int id)
        {
            if (Id == id) return this;
            foreach (var c in children)
            {
                var v = c.FindViewTraversal(id);
                if (v != null) return v;
            }
            return null;
        }

        public class LayoutParams : Java.Lang.Object
        {
            public const int WrapContent = -2;
            public LayoutParams(int width, int height) { Width = width; Height = height; }
            public int Width { get; set; }
            public int Height { get; set; }
        }
    }

    public class LayoutInflater : Java.Lang.Object
    {
        private readonly Context context;
        private LayoutInflater(Context context) { this.context = context; }
        public static LayoutInflater From(Context context) => new LayoutInflater(context);
        public View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);

        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            View view = StandIn.LayoutXml.Inflate(context, resource);
            if (root != null && attachToRoot) { root.AddView(view); return root; }
            return view;
        }
    }

    public enum WindowManagerTypes { ApplicationOverlay = 2038, SystemAlert = 2003, Phone = 2002 }

    [Flags]
    public enum WindowManagerFlags
    {
        NotFocusable = 0x8, NotTouchable = 0x10, NotTouchModal = 0x20, LayoutInScreen = 0x100, LayoutNoLimits = 0x200,
        Fullscreen = 0x400, LayoutInsetDecor = 0x10000, WatchOutsideTouch = 0x40000,
    }

    public class WindowManagerLayoutParams : ViewGroup.LayoutParams
    {
        public WindowManagerLayoutParams(int w, int h, WindowManagerTypes type, WindowManagerFlags flags, Format format) : base(w, h)
        {
            Type = type; Flags = flags; Format = format;
        }
        public WindowManagerTypes Type { get; set; }
        public WindowManagerFlags Flags { get; set; }
        public Format Format { get; set; }
        public GravityFlags Gravity { get; set; }
        public int X { get; set; }
        public int Y { get; set; }
        public float Alpha { get; set; } = 1f;
    }

    public interface IWindowManager : Android.Runtime.IJavaObject
    {
        void AddView(View view, ViewGroup.LayoutParams @params);
        void UpdateViewLayout(View view, ViewGroup.LayoutParams @params);
        void RemoveView(View view);
        Display DefaultDisplay { get; }
        WindowMetrics CurrentWindowMetrics { get; }
    }

    public class Display : Java.Lang.Object
    {
        public void GetRealMetrics(DisplayMetrics outMetrics) => StandIn.Phone.FillMetrics(outMetrics);
        public void GetRealSize(Point outSize) { outSize.X = StandIn.Phone.DisplayWidth; outSize.Y = StandIn.Phone.DisplayHeight; }
    }

    public class WindowMetrics : Java.Lang.Object
    {
        public Rect Bounds => new Rect(0, 0, StandIn.Phone.DisplayWidth, StandIn.Phone.DisplayHeight);
    }

    public class Window : Java.Lang.Object
    {
        public void SetBackgroundDrawable(Android.Graphics.Drawables.Drawable drawable) { }
    }

    public class Surface : Java.Lang.Object { }

    public static class ViewConfiguration
    {
        public static int TapTimeout => 100;
    }
}

namespace Android.Util
{
    public enum DisplayMetricsDensity { Default = 160, Xxhigh = 480 }

    public class DisplayMetrics : Java.Lang.Object
    {
        public int WidthPixels { get; set; }
        public float Density { get; set; }
        public DisplayMetricsDensity DensityDpi { get; set; }
    }

    public static class Log
    {
        public static int Debug(string tag, string msg) => 0;
    }

    public interface IAttributeSet : Android.Runtime.IJavaObject
    {
        string GetAttributeValue(string name);
    }
}
