/*
 * Runs the chosen move on screen as accessibility gestures, and is driven by announcement events
 * that come from this app's own package. In mode 0 it reads the ordered cell list of
 * LayerService.resultView.BestNode and maps each cell through ResultView.PuyoPoints. It joins them
 * into one continuous drag and dispatches it with the touch still held. MyGestureResultCallback
 * then stores a release stroke in PuyoDragUp and sends another announcement, and on that second
 * pass the release is dispatched. In mode 1 each announcement taps mGachaTapPoint once. The static
 * blAction flag marks a gesture in flight and is cleared by the callbacks, OnInterrupt and the
 * error handlers.
 */
using Android.AccessibilityServices;
using Android.App;
using Android.Content;
using Android.Database;
using Android.Graphics;
using Android.Media;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Views.Accessibility;
using Android.Widget;
using Java.Lang;
using AndroidX.Core.Content;
using AndroidX.Fragment.App;
using Java.Interop;
using Android.Content.PM;

namespace PuyottoAnlyzer
{
    /// <summary>
    /// The Name sets the Java class name of this service, which IsAccessibilitySettingsOn builds
    /// from Class.CanonicalName and looks for in the enabled services setting.
    /// </summary>
    [Service(Name = "com.qualetix.puyottoanlyzer.MyAccessibilityService")]
    public class MyAccessibilityService : AccessibilityService
    {
        private AccessibilityServiceInfo serviceInfo = new AccessibilityServiceInfo();

        /// <summary>
        /// Results of every dispatched gesture are delivered on the main looper through this
        /// handler.
        /// </summary>
        private static readonly Handler mainHandler = new Handler(Looper.MainLooper);

        /// <summary>
        /// Filled by DebugTest with the whole chain of strokes it builds, in order, first stroke
        /// first.
        /// </summary>
        public static List<GestureDescription.StrokeDescription> DownDrag = null;

        public static int index = 0;

        /// <summary>
        /// Release stroke waiting to be dispatched. MyGestureResultCallback sets it after a trace
        /// completes, and it is cleared as soon as the next announcement dispatches it.
        /// </summary>
        public static GestureDescription.StrokeDescription PuyoDragUp = null;

        /// <summary>
        /// Set just before each dispatch. When a trace completes while it is still true on API 26
        /// and above, the release step is queued.
        /// </summary>
        public static bool blAction = false;    // ジェスチャー実行中フラグ

        public static int m_AccessibilityMode = 0;    // 0:おじゃまたすくん 1:ガチャ補助

        public static Point mGachaTapPoint = null;    // ガチャ押下

        /// <summary>
        /// Read only on API 26 and above, where each traced point takes TapTimeout plus half a
        /// TapTimeout for every step above 1.
        /// </summary>
        public static int m_NazoriSpeed = 3;  // 消し速度

        protected override void OnServiceConnected()
        {

        }

        /// <summary>
        /// Acts only on announcement events whose package is this app. Every other event type is
        /// named in typeText and then ignored.
        /// </summary>
        public override void OnAccessibilityEvent(AccessibilityEvent e)
        {
            try
            {
                if (e != null)
                {
                    // Three sources of the own package name are accepted: the literal id, the
                    // application context and the service itself.
                    if (e.PackageName == "com.qualetix.puyottoanlyzer"
                        || e.PackageName == this.ApplicationContext.PackageName
                        || e.PackageName == this.PackageName)
                    {
                        string typeText = "";
                        switch (e.EventType)
                        {
                            case EventTypes.NotificationStateChanged:
                                typeText = "TYPE_NOTIFICATION_STATE_CHANGED";
                                break;
                            case EventTypes.ViewClicked:
                                typeText = "TYPE_VIEW_CLICKED";
                                break;
                            case EventTypes.ViewFocused:
                                typeText = "TYPE_VIEW_FOCUSED";
                                break;
                            case EventTypes.ViewLongClicked:
                                typeText = "TYPE_VIEW_LONG_CLICKED";
                                break;
                            case EventTypes.ViewSelected:
                                typeText = "TYPE_VIEW_SELECTED";
                                break;
                            case EventTypes.ViewTextChanged:
                                typeText = "TYPE_VIEW_TEXT_CHANGED";
                                break;
                            case EventTypes.WindowStateChanged:
                                typeText = "TYPE_WINDOW_STATE_CHANGED";
                                break;
                            case EventTypes.Announcement:
                                typeText = "TYPE_ANNOUNCEMENT";
                                break;
                            case EventTypes.GestureDetectionEnd:
                                typeText = "TYPE_GESTURE_DETECTION_END";
                                break;
                            case EventTypes.GestureDetectionStart:
                                typeText = "TYPE_GESTURE_DETECTION_START";
                                break;
                            case EventTypes.TouchExplorationGestureEnd:
                                typeText = "TYPE_TOUCH_EXPLORATION_GESTURE_END";
                                break;
                            case EventTypes.TouchExplorationGestureStart:
                                typeText = "TYPE_TOUCH_EXPLORATION_GESTURE_START";
                                break;
                            case EventTypes.TouchInteractionEnd:
                                typeText = "TYPE_TOUCH_INTERACTION_END";
                                break;
                            case EventTypes.TouchInteractionStart:
                                typeText = "TYPE_TOUCH_INTERACTION_START";
                                break;
                            case EventTypes.ViewAccessibilityFocusCleared:
                                typeText = "TYPE_VIEW_ACCESSIBILITY_FOCUS_CLEARED";
                                break;
                            case EventTypes.ViewAccessibilityFocused:
                                typeText = "TYPE_VIEW_ACCESSIBILITY_FOCUSED";
                                break;
                            case EventTypes.ViewHoverEnter:
                                typeText = "TYPE_VIEW_HOVER_ENTER";
                                break;
                            case EventTypes.ViewHoverExit:
                                typeText = "TYPE_VIEW_HOVER_EXIT";
                                break;
                            case EventTypes.ViewScrolled:
                                typeText = "TYPE_VIEW_SCROLLED";
                                break;
                            case EventTypes.ViewTextSelectionChanged:
                                typeText = "TYPE_VIEW_TEXT_SELECTION_CHANGED";
                                break;
                            case EventTypes.ViewTextTraversedAtMovementGranularity:
                                typeText = "TYPE_VIEW_TEXT_TRAVERSED_AT_MOVEMENT_GRANULARITY";
                                break;
                            case EventTypes.WindowContentChanged:
                                typeText = "TYPE_WINDOW_CONTENT_CHANGED";
                                break;
                            default:
                                typeText = "UNKNOWN_TYPE";
                                break;
                        }
                        // Mode 1 takes priority over tracing. With a tap point set, the
                        // announcement only taps it, and with none set it does nothing.
                        if (typeText == "TYPE_ANNOUNCEMENT")
                        {
                            if(m_AccessibilityMode == 1)
                            {
                                if(mGachaTapPoint != null)
                                {
                                    GachaMode(mGachaTapPoint);
                                }
                            }
                            else if (LayerService.resultView != null)
                            {
                                // Nothing is done until the analysis has produced a best move.
                                if (LayerService.resultView.BestNode != null)
                                {
                                    // A pending release comes first. It is sent on its own and the
                                    // method returns, so the cell list is not traced on this pass.
                                    // Continued strokes exist only from API 26.
                                    if (PuyoDragUp != null && (int)Android.OS.Build.VERSION.SdkInt >= 26)
                                    {
                                        var gdb = new GestureDescription.Builder();
                                        gdb.AddStroke(PuyoDragUp);
                                        base.DispatchGesture(gdb.Build(), new MyGestureResultCallback(), mainHandler);
                                        PuyoDragUp = null;
                                        return;
                                    }
                                    else if (LayerService.resultView.BestNode.DeletePuyoPointOrder.Count >= 1)
                                    {
                                        Android.Graphics.Path path = new Android.Graphics.Path();
                                        // The path object is replaced inside NewAutoNazori, hence
                                        // ref. gestureTime becomes the stroke duration.
                                        long gestureTime = NewAutoNazori(LayerService.resultView.BestNode.DeletePuyoPointOrder, ref path);


                                        GestureDescription.StrokeDescription sd = null;
                                        if((int)Android.OS.Build.VERSION.SdkInt >= 26)
                                        {
                                            // Start is delayed by two TapTimeouts. willContinue
                                            // true keeps the finger down after the last point so
                                            // that the release stroke can continue it.
                                            sd = new GestureDescription.StrokeDescription(path, ViewConfiguration.TapTimeout * 2, gestureTime, true);
                                        }
                                        else
                                        {
                                            // Below API 26 the stroke lifts by itself when its
                                            // duration ends, and the callback adds no release
                                            // step.
                                            sd = new GestureDescription.StrokeDescription(path, ViewConfiguration.TapTimeout * 2, gestureTime);
                                        }

                                        path.Approximate(0.3f);

                                        GestureDescription.Builder builder = new GestureDescription.Builder();
                                        builder.AddStroke(sd);
                                        blAction = true;
                                        base.DispatchGesture(builder.Build(), new MyGestureResultCallback(), mainHandler);
                                        LayerService.ToastAnywhere("なぞり消し中です");
                                    }
                                }
                            }
                            return;
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Any failure is logged and shown, and blAction is reset so the flag does not stay
                // set for a gesture that never ran.
                Android.Util.Log.Debug("ぷよっと解析くん OnAccessibilityEvent", ex.Message);
                Toast.MakeText(this.ApplicationContext, ex.Message, ToastLength.Long).Show();
                blAction = false;
            }
        }

        /// <summary>
        /// Taps point once with a single-point path, pressed for TapTimeout with no start delay and
        /// willContinue false, so the touch ends on its own. GachaGestureResultCallback only resets
        /// blAction, so each further tap needs a new announcement.
        /// </summary>
        public void GachaMode(Android.Graphics.Point point) 
        {
            try
            {
                Android.Graphics.Path path = new Android.Graphics.Path();
                path.MoveTo(point.X, point.Y);

                GestureDescription.StrokeDescription sd = null;
                if ((int)Android.OS.Build.VERSION.SdkInt >= 26)
                {
                    sd = new GestureDescription.StrokeDescription(path, 0, ViewConfiguration.TapTimeout,false);
                }
                else
                {
                    sd = new GestureDescription.StrokeDescription(path, 0, ViewConfiguration.TapTimeout);
                }


                GestureDescription.Builder builder = new GestureDescription.Builder();
                builder.AddStroke(sd);
                blAction = true;
                base.DispatchGesture(builder.Build(), new GachaGestureResultCallback(), mainHandler);

            }
            catch (System.Exception ex)
            {
                Android.Util.Log.Debug("ぷよっと解析くん GachaMode", ex.Message);
                Toast.MakeText(this.ApplicationContext, ex.Message, ToastLength.Long).Show();
                blAction = false;
            }
        }

        /// <summary>
        /// Counts how many of the up to eight neighbours of cell (px, py) are marked 1 in delPoint,
        /// a row-major grid 8 cells wide and 6 tall indexed x + 8 * y. The edge checks skip cells
        /// outside the grid, so corner (0,0) can only see right, down and right-down, at most 3.
        /// </summary>
        public int GetNazoriPoint(int px,int py,int[] delPoint)
        {

            int nazoriNum = 0;
            // 右
            if (px + 1 < PuyoInfo.PUYO_X)
            {
                if (delPoint[(px + 1) + PuyoInfo.PUYO_X * py] == 1) { ++nazoriNum; }
            }
            // 下
            if (py + 1 < PuyoInfo.PUYO_Y)
            {
                if (delPoint[px + PuyoInfo.PUYO_X * (py + 1)] == 1) { ++nazoriNum; }
            }
            // 左
            if (px - 1 >= 0)
            {
                if (delPoint[(px - 1) + PuyoInfo.PUYO_X * py] == 1) { ++nazoriNum; }
            }
            // 上
            if (py - 1 >= 0)
            {
                if (delPoint[px + PuyoInfo.PUYO_X * (py - 1)] == 1) { ++nazoriNum; }
            }
            // 右下
            if (px + 1 < PuyoInfo.PUYO_X && py + 1 < PuyoInfo.PUYO_Y)
            {
                if (delPoint[(px + 1) + PuyoInfo.PUYO_X * (py + 1)] == 1) { ++nazoriNum; }
            }
            // 右上
            if (px + 1 < PuyoInfo.PUYO_X && py - 1 >= 0)
            {
                if (delPoint[(px + 1) + PuyoInfo.PUYO_X * (py - 1)] == 1) { ++nazoriNum; }
            }
            // 左下
            if (px - 1 >= 0 && py + 1 < PuyoInfo.PUYO_Y)
            {
                if (delPoint[(px - 1) + PuyoInfo.PUYO_X * (py + 1)] == 1) { ++nazoriNum; }
            }
            // 左上
            if (px - 1 >= 0 && py - 1 >= 0)
            {
                if (delPoint[(px - 1) + PuyoInfo.PUYO_X * (py - 1)] == 1) { ++nazoriNum; }
            }
            return nazoriNum;
        }

        /// <summary>
        /// Same count limited to the four straight neighbours, so at most 4. A cell on the left
        /// edge such as (0,2) checks right, down and up only.
        /// </summary>
        public int GetNazoriPointUpDownLeftRight(int px, int py, int[] delPoint)
        {
            int nazoriNum = 0;
            // 右
            if (px + 1 < PuyoInfo.PUYO_X)
            {
                if (delPoint[(px + 1) + PuyoInfo.PUYO_X * py] == 1) { ++nazoriNum; }
            }
            // 下
            if (py + 1 < PuyoInfo.PUYO_Y)
            {
                if (delPoint[px + PuyoInfo.PUYO_X * (py + 1)] == 1) { ++nazoriNum; }
            }
            // 左
            if (px - 1 >= 0)
            {
                if (delPoint[(px - 1) + PuyoInfo.PUYO_X * py] == 1) { ++nazoriNum; }
            }
            // 上
            if (py - 1 >= 0)
            {
                if (delPoint[px + PuyoInfo.PUYO_X * (py - 1)] == 1) { ++nazoriNum; }
            }
            return nazoriNum;
        }

        /// <summary>
        /// Only clears the in-flight flag; no gesture is cancelled here.
        /// </summary>
        public override void OnInterrupt()
        {
            if(blAction)
            {
                blAction = false;
            }
        }

        /// <summary>
        /// Builds the trace path through the cells of DeletePuyoPointOrder in list order and
        /// returns its duration in milliseconds. Each cell (x, y) becomes the screen point
        /// ResultView.PuyoPoints[x + 8 * y]. The list is consumed because entries are removed as
        /// they are read, and an empty list throws on the first read. Duration is one interval per
        /// cell plus one for the closing move, so 3 cells at 200 ms give 800 ms.
        /// </summary>
        long NewAutoNazori(List<System.Drawing.Point> DeletePuyoPointOrder, ref Android.Graphics.Path MovePath)
        {
            long time = 0;

            long intervalTime = 0;
            if((int)Android.OS.Build.VERSION.SdkInt >= 26)
            {
                // With speed 3 this is TapTimeout * 2. If TapTimeout were 100 ms, 100 + 100 * 0.5
                // * 2 = 200 ms per point; speed 1 gives just TapTimeout.
                intervalTime = (long)(ViewConfiguration.TapTimeout + ViewConfiguration.TapTimeout * 0.5 * (m_NazoriSpeed - 1));
            }
            else
            {
                // Older versions use a fixed four TapTimeouts per point and ignore m_NazoriSpeed.
                intervalTime = ViewConfiguration.TapTimeout * 4;
            }

            int tabi = 0, tabj = 0;
            int px = 0, py = 0;
            System.Drawing.Point dp;
            dp=DeletePuyoPointOrder[0];
            DeletePuyoPointOrder.RemoveAt(0);
            tabi = dp.X;
            tabj = dp.Y;
            px = ResultView.PuyoPoints[tabi + PuyoInfo.PUYO_X * tabj].X;
            py = ResultView.PuyoPoints[tabi + PuyoInfo.PUYO_X * tabj].Y;

            int nextpx = px;
            int nextpy = py;
            MovePath = new Android.Graphics.Path();
            // The first segment has zero length. It opens the path on the first cell, and its
            // interval is counted like any other.
            MovePath.MoveTo(px, py);
            MovePath.LineTo(nextpx, nextpy);
            time += intervalTime;

            while (DeletePuyoPointOrder.Count > 0)
            {
                dp = DeletePuyoPointOrder[0];
                DeletePuyoPointOrder.RemoveAt(0);
                tabi = dp.X;
                tabj = dp.Y;
                nextpx = ResultView.PuyoPoints[tabi + PuyoInfo.PUYO_X * tabj].X;
                nextpy = ResultView.PuyoPoints[tabi + PuyoInfo.PUYO_X * tabj].Y;
                MovePath.LineTo(nextpx, nextpy);
                time += intervalTime;
            }

            // A last one-pixel move right and down from the final cell, with its own interval, so
            // the path ends just off that cell's point.
            MovePath.LineTo(nextpx + 1, nextpy + 1);
            time += intervalTime;
            return time;
        }

        /// <summary>
        /// Builds a fixed test chain: press at (472,1942), drag left to x 337, up two steps of 126,
        /// right by 135 back to x 472, then release. Each stroke continues the previous one,
        /// starting where its time ends. All six strokes go into DownDrag, and only the first is
        /// returned.
        /// </summary>
        public GestureDescription.StrokeDescription DebugTest()
        {
            
            DownDrag = new List<GestureDescription.StrokeDescription>();
            var stokeD = TapDown(new Android.Graphics.Point(472, 1942));
            DownDrag.Add(stokeD);

            var Onepoint = new Android.Graphics.Point(337, 1942);
            var stokeD2 = TapDrag(stokeD, Onepoint);
            DownDrag.Add(stokeD2);

            var Twopoint = new Android.Graphics.Point(337, 1942 - 126);
            var stokeD3 = TapDrag(stokeD2, Twopoint);
            DownDrag.Add(stokeD3);

            var Threepoint = new Android.Graphics.Point(337, 1942 - 126 * 2);
            var stokeD4 = TapDrag(stokeD3, Threepoint);
            DownDrag.Add(stokeD4);

            var Fourpoint = new Android.Graphics.Point(337+135, 1942 - 126 * 2);
            var stokeD5 = TapDrag(stokeD4, Fourpoint);
            DownDrag.Add(stokeD5);

            var stokeD6 = TapUp(stokeD5);
            DownDrag.Add(stokeD6);
            
            return stokeD;
        }
        /// <summary>
        /// A press held for TapTimeout at one point. willContinue true lets TapDrag and TapUp
        /// continue it.
        /// </summary>
        public static GestureDescription.StrokeDescription TapDown(Android.Graphics.Point point)
        {
            Android.Graphics.Path tabP = new Android.Graphics.Path();
            tabP.MoveTo(point.X, point.Y);
            return new GestureDescription.StrokeDescription(tabP, 0, ViewConfiguration.TapTimeout, true);
        }
        /// <summary>
        /// Continues lastStroke from where its time ends, held for one TapTimeout at the point where
        /// its path ends, with willContinue false, which lifts the touch. ContinueStroke requires
        /// lastStroke to have been built with willContinue true.
        /// </summary>
        public static GestureDescription.StrokeDescription TapUp(GestureDescription.StrokeDescription lastStroke)
        {
            // The last triple of Approximate is the end of the path.
            float[] lastLocation = lastStroke.Path.Approximate(0.3f);
            Android.Graphics.Path tabP = new Android.Graphics.Path();
            tabP.MoveTo(lastLocation[lastLocation.Length - 2], lastLocation[lastLocation.Length - 1]);
            return lastStroke.ContinueStroke(tabP,
                lastStroke.StartTime + lastStroke.Duration,
                ViewConfiguration.TapTimeout,
                false);
        }

        /// <summary>
        /// Continues fromStroke from its end time with a straight drag to point lasting TapTimeout,
        /// keeping the touch down for further continuations.
        /// </summary>
        public static GestureDescription.StrokeDescription TapDrag(GestureDescription.StrokeDescription fromStroke, Android.Graphics.Point point)
        {
            // Approximate returns triples of fraction, x and y. Indices 4 and 5 are the x and y of
            // the second point, which for a single straight segment is where it ends.
            float[] lastLocation = fromStroke.Path.Approximate(0.3f);
            float lastX = lastLocation[4];
            float lastY = lastLocation[5];
            Android.Graphics.Path tabP = new Android.Graphics.Path();
            tabP.MoveTo(lastX, lastY);
            tabP.LineTo(point.X, point.Y);
            return fromStroke.ContinueStroke(tabP,
                fromStroke.StartTime + fromStroke.Duration,
                ViewConfiguration.TapTimeout,
                true);
        }


        /// <summary>
        /// Reports whether accessibility is on and this service appears in the enabled services
        /// setting read through mContext.
        /// </summary>
        public bool IsAccessibilitySettingsOn(Android.Content.Context mContext)
        {
            int accessibilityEnabled = 0;
            // Expected form of an enabled entry: package name, a slash, then the Java class name
            // of this service.
            string service = mContext.PackageName + "/" + Class.CanonicalName;
            try
            {
                // A missing setting is only logged. accessibilityEnabled then stays 0 and the
                // method returns false.
                accessibilityEnabled = Android.Provider.Settings.Secure.GetInt(mContext.ApplicationContext.ContentResolver, Android.Provider.Settings.Secure.AccessibilityEnabled);
            }
            catch (Android.Provider.Settings.SettingNotFoundException ex)
            {
                Android.Util.Log.Debug("ぷよっと解析くん IsAccessibilitySettingsOn", ex.Message);
            }
            TextUtils.SimpleStringSplitter mStringColonSplitter = new TextUtils.SimpleStringSplitter(':');

            if (accessibilityEnabled == 1)
            {
                // The value is a colon-separated list of package/class entries, each compared
                // whole to service; a null value gives false.
                string settingValue = Android.Provider.Settings.Secure.GetString(mContext.ApplicationContext.ContentResolver, Android.Provider.Settings.Secure.EnabledAccessibilityServices);
                if (settingValue != null)
                {
                    mStringColonSplitter.SetString(settingValue);
                    while (mStringColonSplitter.HasNext)
                    {
                        if (mStringColonSplitter.Next().Equals(service))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }


    }

    /// <summary>
    /// Completion handler for traces and releases. After a trace it queues the release and triggers
    /// the service again; after a release it only clears state.
    /// </summary>
    public class MyGestureResultCallback : AccessibilityService.GestureResultCallback
    {
        public override void OnCompleted(GestureDescription gestureDescription)
        {
            base.OnCompleted(gestureDescription);
            if (MyAccessibilityService.blAction && (int)Android.OS.Build.VERSION.SdkInt >= 26)
            {
                // The last stroke of the finished gesture is the trace, whose held touch the
                // release continues.
                GestureDescription.StrokeDescription sd = gestureDescription.GetStroke(gestureDescription.StrokeCount - 1);
                TapUP(sd);
            }
            else
            {
                MyAccessibilityService.PuyoDragUp = null;
            }
            // Cleared after TapUP has queued the release. The release is dispatched without
            // setting the flag again, so its own completion takes the else branch and the chain
            // stops.
            MyAccessibilityService.blAction = false;
        }

        public override void OnCancelled(GestureDescription gestureDescription)
        {
            base.OnCancelled(gestureDescription);
            MyAccessibilityService.blAction = false;

        }

        /// <summary>
        /// Stores the release stroke, then sends a synthetic announcement carrying this app's
        /// package name through LayerService.mAccessibilityManager, so OnAccessibilityEvent picks
        /// it up and dispatches PuyoDragUp.
        /// </summary>
        private void TapUP(GestureDescription.StrokeDescription sd)
        {
            MyAccessibilityService.PuyoDragUp = MyAccessibilityService.TapUp(sd);
            AccessibilityEvent ae = null;
            // API 33 and above construct the event directly; older versions use Obtain.
            if ((int)Android.OS.Build.VERSION.SdkInt >= 33 && OperatingSystem.IsAndroidVersionAtLeast(33))
            {
                ae = new AccessibilityEvent();
            }
            else
            {
                ae = AccessibilityEvent.Obtain();
            }

            ae.EventType = EventTypes.Announcement;
            ae.PackageName = Android.App.Application.Context.PackageName;
            // Waits 100 ms on the callback's thread before sending.
            Java.Lang.Thread.Sleep(100);
            LayerService.mAccessibilityManager.SendAccessibilityEvent(ae);
        }

    }

    /// <summary>
    /// Completion or cancellation of a gacha tap only clears blAction, and no release or repeat
    /// follows.
    /// </summary>
    public class GachaGestureResultCallback : AccessibilityService.GestureResultCallback
    {
        public override void OnCompleted(GestureDescription gestureDescription)
        {
            base.OnCompleted(gestureDescription);
            MyAccessibilityService.blAction = false;
        }

        public override void OnCancelled(GestureDescription gestureDescription)
        {
            base.OnCancelled(gestureDescription);
            MyAccessibilityService.blAction = false;

        }
    }
}
