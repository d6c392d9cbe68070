/*
 * Shows three overlay windows on top of other apps from a started service: a draggable control
 * bar, a step panel, and a draggable target marker. The user walks the marker through four
 * positions with the decide and back buttons. The marker's centre for each step goes into the
 * shared m_GachaTouchPoint list, which is saved to and loaded from shared preferences as "x,y"
 * strings. When tapping is switched on, a background loop waits fixed delays and hands each stored
 * point to MyAccessibilityService through static fields before sending an announcement
 * accessibility event. OnCreate must run before OnStartCommand, because it fills in the screen
 * size and window type that the layout parameters and toast windows read.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Hardware.Input;
using Android.Media;
using Android.OS;
using Android.Provider;
using Android.Text;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using System;
using System.Threading.Tasks;
using Java.Text;
using Java.Util;
using Android.Views.Accessibility;
using System.Collections.Generic;
using AndroidX.Preference;

namespace PuyottoAnlyzer
{
    /// <summary>
    /// Registers the service under a fixed Java class name instead of a generated one, so that name
    /// can be used to address it.
    /// </summary>
    [Service(Name = "com.qualetix.puyottoanlyzer.LayerServiceForGacha")]
    public class LayerServiceForGacha : Service
    {
        //共有定数
        static readonly Handler mainHandler = new Handler(Looper.MainLooper);

        //宣言
        static IWindowManager windowManager;
        /// <summary>
        /// Static so that the static toast helpers build their windows with the same overlay type
        /// that OnCreate chose for this API level.
        /// </summary>
        static WindowManagerTypes windowManagerTypes;

        /// <summary>
        /// The control bar holding the start, stop and setting buttons, with the title text as its
        /// drag handle.
        /// </summary>
        View ViewGachaMain;
        /// <summary>
        /// The step panel whose text tells which of the four points is being recorded.
        /// </summary>
        View ViewGachaSetting;
        /// <summary>
        /// The marker window whose centre becomes a stored tap point.
        /// </summary>
        View ViewGachaTarget;
        /// <summary>
        /// The layout params below are changed in place by the drag and placement code and then
        /// reapplied with UpdateViewLayout.
        /// </summary>
        WindowManagerLayoutParams paramGachaMain;
        WindowManagerLayoutParams paramGachaSetting;
        WindowManagerLayoutParams paramGachaTarget;
        /// <summary>
        /// Screen width and height in pixels, filled in by GetScreenSize; they are static because
        /// MakeMyToast also reads the height.
        /// </summary>
        static int intHardwareWidth;
        static int intHardwareHeight;
        /// <summary>
        /// Index, from 0 to 3, of the point being recorded; Decide moves it forward, Back moves it
        /// back, and it returns to 0 after point 3 is confirmed.
        /// </summary>
        int m_SettingMode;
        /// <summary>
        /// Four tap points in order: index 0 is tapped once at the start, and indexes 1 to 3 are
        /// tapped on every pass of the loop; SettingLoad replaces the whole list.
        /// </summary>
        public static List<Point> m_GachaTouchPoint;

        /// <summary>
        /// Marker size, measured from the view in GetGachaPoint; it is zero until then, so
        /// ParamSetting first puts the marker's top-left corner at the screen centre.
        /// </summary>
        int intTargetWidth;
        int intTargetHeight;

        int _ox;        // 動きを検知し始めた際のView左上辺X座標
        int _oy;        // 動きを検知し始めた際のView左上辺Y座標
        /// <summary>
        /// Top-left of the marker window after the last drag or placement; SetGachaPoint adds half
        /// the marker size to get the centre.
        /// </summary>
        int LastTargetX;
        int LastTargetY;
        /// <summary>
        /// Set by the start button and cleared by it and by OnDestroy; the GachaStart loop keeps
        /// running only while this is true. Volatile, because the loop reads it on a pool thread.
        /// </summary>
        volatile bool blGachaNow;
        /// <summary>
        /// True while a GachaStart pass is tapping; shared by the calls, so a second start during
        /// a pass does nothing and the running loop goes on.
        /// </summary>
        volatile bool blAction;
        /// <summary>
        /// Set by OnDestroy, so a pass under way sends no more taps once the service is gone.
        /// </summary>
        volatile bool blDestroyed;
        /// <summary>
        /// Start time from the launching intent, parsed in CheckExpDate with the pattern
        /// "yyyy/MM/dd HH:mm:ss".
        /// </summary>
        static string strStartDateTime;

        /// <summary>
        /// Static and kept from OnCreate so SendMyAccessibilityEvent can check whether
        /// accessibility is on and dispatch events through it.
        /// </summary>
        public static AccessibilityManager mAccessibilityManager;

        /// <summary>
        /// サービス開始時にオーバーレイで表示するレイアウトを登録する。
        /// </summary>
        public override void OnCreate()
        {
            // Failures here are reported as a toast instead of stopping the service.
            try
            {
                base.OnCreate();

                mAccessibilityManager = (AccessibilityManager)GetSystemService(AccessibilityService);

                //解析処理画面サイズ取得
                GetScreenSize();

                //API Level 26以上
                if ((int)global::Android.OS.Build.VERSION.SdkInt >= 26)
                {
                    // From API 26, windows drawn over other apps must use the ApplicationOverlay
                    // type; older versions use SystemAlert.
                    windowManagerTypes = WindowManagerTypes.ApplicationOverlay;
                }
                else
                {
                    windowManagerTypes = WindowManagerTypes.SystemAlert;
                }
            }
            catch (Exception e)
            {
                ToastAnywhere("サービス開始に失敗しました" + e.Message);
            }
        }

        /// <summary>
        /// サービス起動時に表示するViewを登録する。
        /// </summary>
        /// <param name="intent">A description of the parameter.</param>
        /// <param name="flags">Additional data about this start request.</param>
        /// <param name="startId">A unique integer representing this specific request to start.</param>
        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            try
            {
                if ((int)global::Android.OS.Build.VERSION.SdkInt >= 26)
                {
                    // On API 26 and later the service promotes itself to the foreground;
                    // CreateNotificationChannel calls StartForeground.
                    CreateNotificationChannel(intent);
                }
                // Kept statically for CheckExpDate; it is read before the overlays are built.
                strStartDateTime = intent.GetStringExtra("StartDateTime");
                // Every start command inflates the views again and adds them as new windows.
                OverlayView();
            }
            catch(Exception e)
            {
                ToastAnywhere("サービス起動に失敗しました" + e.Message);
            }
            // NotSticky: the system does not recreate the service after killing it.
            return StartCommandResult.NotSticky;
        }
        /// <summary>
        /// 通知の作成
        /// </summary>
        /// <param name="intent">A description of the parameter.</param>
        private void CreateNotificationChannel(Intent intent)
        {
            try
            {
                // Uses the application context, so the channel and notification are not tied to
                // this service object.
                Context context = ApplicationContext;

                //通知チャンネル作成
                string NOTIFICATION_CHANNEL_ID = "default";
                string NOTIFICATION_CHANNEL_NAME = context.GetString(Resource.String.NotificationChennelName);
                // Tapping the notification opens MainActivity; the Immutable flag is required from
                // API 31.
                PendingIntent pendingIntent = PendingIntent.GetActivity(context, 0, new Intent(context, typeof(MainActivity)), PendingIntentFlags.Immutable);

                NotificationManager notificationManager = (NotificationManager)context.GetSystemService(NotificationService);
                // Importance None, plus no sound and no vibration, keeps the required foreground
                // notification silent.
                NotificationChannel channel = new NotificationChannel(NOTIFICATION_CHANNEL_ID, NOTIFICATION_CHANNEL_NAME, NotificationImportance.None);
                // 通知時の音とバイブレーションを設定
                channel.SetSound(null, null);
                channel.EnableVibration(false);

                // The channel and foreground start happen only when the notification manager was
                // obtained.
                if (notificationManager != null)
                {
                    notificationManager.CreateNotificationChannel(channel);

                    Notification.Builder notification = new Notification.Builder(context, NOTIFICATION_CHANNEL_ID)
                        .SetContentTitle(NOTIFICATION_CHANNEL_NAME) //通知タイトル
                        .SetContentText("APPLICATION_OVERLAY")      //CharSequence
                        .SetAutoCancel(true)
                        .SetContentIntent(pendingIntent)
                        .SetWhen(Java.Lang.JavaSystem.CurrentTimeMillis());

                    // Notification ID 1; StartForeground must be called for a foreground service
                    // on API 26 and later.
                    StartForeground(1, notification.Build());
                }
            }
            catch (Exception e)
            {
                ToastAnywhere("通知チャンネル作成に失敗しました" + e.Message);
            }
        }

        /// <summary>
        /// サービス終了時にView削除
        /// </summary>
        public override void OnDestroy()
        {
            // Ends the tap loop after its current pass, which sends no more taps, and removes the
            // overlay windows added in UpdateWindowManager, otherwise they would stay on screen
            // after the service ends.
            base.OnDestroy();
            blGachaNow = false;
            blDestroyed = true;

            // The null checks cover the case where OverlayView failed before inflating a view.
            if (ViewGachaMain != null)
            {
                windowManager.RemoveView(ViewGachaMain);
            }

            if (ViewGachaSetting != null)
            {
                windowManager.RemoveView(ViewGachaSetting);
            }

            if (ViewGachaTarget != null)
            {
                windowManager.RemoveView(ViewGachaTarget);
            }
        }

        /// <summary>
        /// 解析分析対象画面サイズ取得　
        /// </summary>
        private void GetScreenSize()
        {
            // Uses a local window manager, because the static field is only assigned later, in
            // OverlayView.
            IWindowManager windowManager = (IWindowManager)GetSystemService(WindowService);

            if ((int)global::Android.OS.Build.VERSION.SdkInt >= 30)
            {
                ISharedPreferences SavedVal = PreferenceManager.GetDefaultSharedPreferences(this);
                // A stored preference picks the method; the default "new_method" reads the current
                // window bounds, and any other value uses the real display size.
                string strObtainMethod = SavedVal.GetString(GetString(Resource.String.ObtainMethod), "new_method");

                if (strObtainMethod == "new_method")
                {
                    if (OperatingSystem.IsAndroidVersionAtLeast(30))
                    {
                        // The bounds cover the whole window, system bars included.
                        Rect bounds = windowManager.CurrentWindowMetrics.Bounds;

                        intHardwareWidth = bounds.Width();
                        intHardwareHeight = bounds.Height();
                        return;
                    }
                }
                else
                {
#pragma warning disable CA1422
                    // The legacy display calls are deprecated from API 30, so the warning is
                    // suppressed for this branch.
                    DisplayMetrics displayMetrics = new DisplayMetrics();
                    windowManager.DefaultDisplay.GetRealMetrics(displayMetrics);

                    Point realSize = new Point();
                    windowManager.DefaultDisplay.GetRealSize(realSize);
#pragma warning restore CA1422
                    intHardwareWidth = realSize.X;
                    intHardwareHeight = realSize.Y;
                    return;
                }
            }
            else
            {
                // Below API 30 the real display size, system bars included, is always used.
                if (!OperatingSystem.IsAndroidVersionAtLeast(30))
                {
                    //API Level 30未満の時はディスプレーサイズ情報はRealを使用
                    DisplayMetrics displayMetrics = new DisplayMetrics();
                    windowManager.DefaultDisplay.GetRealMetrics(displayMetrics);

                    Point realSize = new Point();
                    windowManager.DefaultDisplay.GetRealSize(realSize);
                    intHardwareWidth = realSize.X;
                    intHardwareHeight = realSize.Y;
                }
            }
        }

        /// <summary>
        /// View登録処理　
        /// </summary>
        public void OverlayView()
        {
            try
            {
                // JavaCast is needed because GetSystemService returns a Java object; the static
                // field set here is also used by the static toast helper.
                windowManager = GetSystemService(Context.WindowService).JavaCast<IWindowManager>();
                LayoutInflater layoutInflater = LayoutInflater.From(this);

                //ウィンドウ関連
                ViewGachaMain = layoutInflater.Inflate(Resource.Layout.overlay_gacha_main, null);
                // The title text acts as the drag handle for the control bar and step panel
                // together.
                ViewGachaMain.FindViewById(Resource.Id.buttonGachaStart).Click += ViewGachaMain_Click_Start;
                ViewGachaMain.FindViewById(Resource.Id.buttonGachaStop).Click += ViewGachaMain_Click_Stop;
                ViewGachaMain.FindViewById(Resource.Id.textGachaTitle).Touch += ViewGachaMain_Touch_Move;
                ViewGachaMain.FindViewById(Resource.Id.buttonGachaSetting).Click += ViewGachaMain_Click_Setting;

                ViewGachaSetting = layoutInflater.Inflate(Resource.Layout.overlay_gacha_setting, null);
                ViewGachaSetting.FindViewById(Resource.Id.buttonBack).Click += ViewGachaSetting_Click_Back;
                ViewGachaSetting.FindViewById(Resource.Id.buttonDecide).Click += ViewGachaSetting_Click_Decide;
                // The panel and marker windows are still added, but their inner content starts
                // hidden until the setting button is pressed.
                ViewGachaSetting.FindViewById(Resource.Id.viewGachaSetting).Visibility = ViewStates.Invisible; //非表示にする
                ViewGachaSetting.FindViewById<TextView>(Resource.Id.textViewMode).Text = ApplicationContext.GetString(Resource.String.GachaRemind0);

                ViewGachaTarget = layoutInflater.Inflate(Resource.Layout.overlay_gacha_target, null);
                ViewGachaTarget.FindViewById(Resource.Id.textTarget).Touch += OverLayViewGacha_Touch_Target;
                ViewGachaTarget.FindViewById(Resource.Id.viewGachaTarget).Visibility = ViewStates.Invisible;  //非表示にする

                //パラメーター関連
                ParamSetting();

                //初期表示
                UpdateWindowManager(0);
                // Saved points are loaded after the windows exist, so GetGachaPoint can later move
                // the marker onto them.
                SettingLoad("Gacha_Point");
            }
            catch (Exception e)
            {
                ToastAnywhere("オーバーレイ初期表示設定に失敗しました。" + e.Message);
            }
        }
        /// <summary>
        /// All three windows are not focusable and not touch-modal, so touches outside them pass
        /// through to the app underneath. Example with a height of 2400: the main bar sits 2400/16
        /// = 150 px from the top, and the panel sits 2400/32*5 = 375 px from the top.
        /// </summary>
        private void ParamSetting()
        {
            paramGachaMain = new WindowManagerLayoutParams(
                ViewGroup.LayoutParams.WrapContent,
                ViewGroup.LayoutParams.WrapContent,
                windowManagerTypes,
                WindowManagerFlags.LayoutInsetDecor | WindowManagerFlags.Fullscreen | WindowManagerFlags.LayoutNoLimits | WindowManagerFlags.LayoutInScreen | WindowManagerFlags.NotTouchModal | WindowManagerFlags.NotFocusable,
                global::Android.Graphics.Format.Translucent)
            {
                Gravity = GravityFlags.Top | GravityFlags.CenterHorizontal,
                X = 0,
                Y = intHardwareHeight / 16
            };

            paramGachaSetting = new WindowManagerLayoutParams(
                ViewGroup.LayoutParams.WrapContent,
                ViewGroup.LayoutParams.WrapContent,
                windowManagerTypes,
                WindowManagerFlags.LayoutInsetDecor | WindowManagerFlags.Fullscreen | WindowManagerFlags.LayoutNoLimits | WindowManagerFlags.LayoutInScreen | WindowManagerFlags.NotTouchModal | WindowManagerFlags.NotFocusable,
                global::Android.Graphics.Format.Translucent)
            {
                Gravity = GravityFlags.Top | GravityFlags.CenterHorizontal,
                X = 0,
                Y = intHardwareHeight / 32 * 5
            };

            // Gravity top-left makes X and Y absolute screen coordinates, matching the stored tap
            // points.
            paramGachaTarget = new WindowManagerLayoutParams(
                ViewGroup.LayoutParams.WrapContent,
                ViewGroup.LayoutParams.WrapContent,
                windowManagerTypes,
                WindowManagerFlags.LayoutInsetDecor | WindowManagerFlags.Fullscreen | WindowManagerFlags.LayoutNoLimits | WindowManagerFlags.LayoutInScreen | WindowManagerFlags.NotTouchModal | WindowManagerFlags.NotFocusable,
                global::Android.Graphics.Format.Translucent)
            {
                Gravity = GravityFlags.Top | GravityFlags.Left,
                X = intHardwareWidth / 2 - intTargetWidth / 2,
                Y = intHardwareHeight / 2 - intTargetHeight / 2
            };
        }
        /// <summary>
        /// On API 31 and later, touches pass through an overlay only if its opacity does not exceed
        /// MaximumObscuringOpacityForTouch, so that limit is used as the alpha; older versions use
        /// 0.8. Mode 0 adds all three windows, and any other mode only sets the Alpha fields.
        /// </summary>
        private void UpdateWindowManager(int intMode)
        {
            float alpha;
            if ((int)global::Android.OS.Build.VERSION.SdkInt >= 31)
            {
                InputManager im = (InputManager)GetSystemService(InputService);
                alpha = im.MaximumObscuringOpacityForTouch;
            }
            else
            {
                alpha = 0.8f;
            }
            paramGachaMain.Alpha = alpha;
            paramGachaSetting.Alpha = alpha;
            paramGachaTarget.Alpha = alpha;

            if (intMode == 0)
            {
                windowManager.AddView(ViewGachaMain, paramGachaMain);
                windowManager.AddView(ViewGachaSetting, paramGachaSetting);
                windowManager.AddView(ViewGachaTarget, paramGachaTarget);
            }
        }
        // ガチャ関連
        private void ViewGachaMain_Click_Start(object sender, EventArgs e)
        {
            // Toggles the flag and the button label; GachaStart runs on every click, and with the
            // flag off the earlier loop ends at its next check.
            if (blGachaNow)
            {
                blGachaNow = false;
                ViewGachaMain.FindViewById<Button>(Resource.Id.buttonGachaStart).Text = "タッチ\nOFF";
            }
            else
            {
                blGachaNow = true;
                ViewGachaMain.FindViewById<Button>(Resource.Id.buttonGachaStart).Text = "タッチ\nON";
            }

            GachaStart();
        }
        private void ViewGachaMain_Click_Stop(object sender, EventArgs e)
        {
            // Stopping the service triggers OnDestroy, which removes the overlays; then the main
            // activity is reopened.
            Intent intent = new Intent(this, typeof(MainActivity));
            try
            {
                this.StopSelf();

                // NewTask is required when starting an activity from a service context.
                intent.AddFlags(ActivityFlags.NewTask);
                StartActivity(intent);
            }
            catch (Exception er)
            {
                ToastAnywhere("停止に失敗しました。" + er.Message);
            }
            finally
            {
                intent?.Dispose();
            }
        }
        private void ViewGachaMain_Touch_Move(object sender, View.TouchEventArgs e)
        {
            // Dragging moves the main bar and step panel together by the distance since the last
            // event. Example: Down at RawX 300, then Move to 320, shifts both by +20.
            switch (e.Event.Action)
            {
                case MotionEventActions.Down:   //動きの検知開始
                    ViewGachaMain.SetBackgroundColor(Color.DimGray);
                    break;

                case MotionEventActions.Move:
                    int distanceX = (int)e.Event.RawX - _ox;
                    int distanceY = (int)e.Event.RawY - _oy;
                    paramGachaMain.X += distanceX;
                    paramGachaMain.Y += distanceY;
                    paramGachaSetting.X += distanceX;
                    paramGachaSetting.Y += distanceY;

                    //ビューの再描画
                    windowManager.UpdateViewLayout(ViewGachaMain, paramGachaMain);
                    windowManager.UpdateViewLayout(ViewGachaSetting, paramGachaSetting);
                    break;

                case MotionEventActions.Up:
                    ViewGachaMain.SetBackgroundColor(Color.Transparent);
                    break;
            }

            // The last raw position is recorded after every event, so a Down sets the starting
            // point; the marker handler shares these fields, but each drag begins with its own
            // Down.
            _ox = (int)e.Event.RawX;
            _oy = (int)e.Event.RawY;
        }
        /// <summary>
        /// Shows or hides the panel and marker together, and always restarts recording at point 0
        /// with the marker placed on it and its prompt shown.
        /// </summary>
        private void ViewGachaMain_Click_Setting(object sender, EventArgs e)
        {
            try
            {
                if (ViewGachaSetting.FindViewById(Resource.Id.viewGachaSetting).Visibility == ViewStates.Invisible)
                {
                    ViewGachaSetting.FindViewById(Resource.Id.viewGachaSetting).Visibility = ViewStates.Visible;
                    ViewGachaTarget.FindViewById(Resource.Id.viewGachaTarget).Visibility = ViewStates.Visible;
                }
                else
                {
                    ViewGachaSetting.FindViewById(Resource.Id.viewGachaSetting).Visibility = ViewStates.Invisible;
                    ViewGachaTarget.FindViewById(Resource.Id.viewGachaTarget).Visibility = ViewStates.Invisible;
                }

                GetGachaPoint(0);
                m_SettingMode = 0;
                ViewGachaSetting.FindViewById<TextView>(Resource.Id.textViewMode).Text = ApplicationContext.GetString(Resource.String.GachaRemind0);
            }
            catch (Exception er)
            {
                ToastAnywhere("設定画面表示処理に失敗しました。" + er.Message);
            }
        }

        /// <summary>
        /// ViewGachaSettingビューの戻るボタン押下時
        /// </summary>
        /// <param name="sender">A description of the parameter.</param>
        /// <param name="e">A description of the parameter.</param>
        private void ViewGachaSetting_Click_Back(object sender, EventArgs e)
        {
            try
            {
                // Moves the marker to the previous point; in step 0 this is index -1, which
                // GetGachaPoint ignores.
                GetGachaPoint(m_SettingMode - 1);
                View viewSetting = ViewGachaSetting.FindViewById(Resource.Id.viewGachaSetting);
                View viewTarget = ViewGachaTarget.FindViewById(Resource.Id.viewGachaTarget);
                TextView textViewMode = ViewGachaSetting.FindViewById<TextView>(Resource.Id.textViewMode);

                // In step 0, Back closes the panel and marker; otherwise it goes back one step and
                // shows that step's prompt.
                switch (m_SettingMode)
                {
                    case 0:
                        viewSetting.Visibility = ViewStates.Invisible;
                        viewTarget.Visibility = ViewStates.Invisible;
                        break;
                    case 1:
                        m_SettingMode = 0;
                        textViewMode.Text = ApplicationContext.GetString(Resource.String.GachaRemind0);
                        break;
                    case 2:
                        m_SettingMode = 1;
                        textViewMode.Text = ApplicationContext.GetString(Resource.String.GachaRemind1);
                        break;
                    case 3:
                        m_SettingMode = 2;
                        textViewMode.Text = ApplicationContext.GetString(Resource.String.GachaRemind2);
                        break;
                }
            }
            catch (Exception er)
            {
                ToastAnywhere("戻るに失敗しました。" + er.Message);
            }
        }

        /// <summary>
        /// ViewGachaSettingビューの確定ボタン押下時
        /// </summary>
        /// <param name="sender">A description of the parameter.</param>
        /// <param name="e">A description of the parameter.</param>
        private void ViewGachaSetting_Click_Decide(object sender, EventArgs e)
        {
            try
            {
                // Stores the marker centre for the current step, then moves the marker to the next
                // saved point; after step 3, index 4 is ignored.
                SetGachaPoint(m_SettingMode);
                View viewSetting = ViewGachaSetting.FindViewById(Resource.Id.viewGachaSetting);
                View viewTarget = ViewGachaTarget.FindViewById(Resource.Id.viewGachaTarget);
                TextView textViewMode = ViewGachaSetting.FindViewById<TextView>(Resource.Id.textViewMode);

                switch (m_SettingMode)
                {
                    case 0:
                        m_SettingMode = 1;
                        textViewMode.Text = ApplicationContext.GetString(Resource.String.GachaRemind1);
                        break;
                    case 1:
                        m_SettingMode = 2;
                        textViewMode.Text = ApplicationContext.GetString(Resource.String.GachaRemind2);
                        break;
                    case 2:
                        m_SettingMode = 3;
                        textViewMode.Text = ApplicationContext.GetString(Resource.String.GachaRemind3);
                        break;
                    // After the fourth point, the step wraps to 0, the windows hide, and all four
                    // points are saved under keys "Gacha_Point0" to "Gacha_Point3".
                    case 3:
                        m_SettingMode = 0;
                        textViewMode.Text = ApplicationContext.GetString(Resource.String.GachaRemind0);

                        viewSetting.Visibility = ViewStates.Invisible;
                        viewTarget.Visibility = ViewStates.Invisible;
                        SettingSave("Gacha_Point");
                        break;
                }
            }
            catch (Exception er)
            {
                ToastAnywhere("確定に失敗しました。" + er.Message);
            }
        }

        /// <summary>
        /// ViewGachaTargetビューのタッチイベント
        /// </summary>
        /// <param name="sender">A description of the parameter.</param>
        /// <param name="e">A description of the parameter.</param>
        private void OverLayViewGacha_Touch_Target(object sender, View.TouchEventArgs e)
        {
            // Works like the control-bar drag, but moves only the marker window.
            switch (e.Event.Action)
            {
                case MotionEventActions.Down:   //動きの検知開始
                    ViewGachaTarget.SetBackgroundColor(Color.DimGray);
                    break;

                case MotionEventActions.Move:
                    int distanceX = (int)e.Event.RawX - _ox;
                    int distanceY = (int)e.Event.RawY - _oy;
                    paramGachaTarget.X += distanceX;
                    paramGachaTarget.Y += distanceY;

                    //ビューの再描画
                    windowManager.UpdateViewLayout(ViewGachaTarget, paramGachaTarget);
                    break;

                case MotionEventActions.Up:
                    ViewGachaTarget.SetBackgroundColor(Color.Transparent);
                    break;
            }

            _ox = (int)e.Event.RawX;
            _oy = (int)e.Event.RawY;
            // Updated on every event, so Decide stores the marker's latest position.
            LastTargetX = paramGachaTarget.X;   //視点座標用
            LastTargetY = paramGachaTarget.Y;   //視点座標用
        }
        /// <summary>
        /// Checks whether the "NazoriExpDate" value in the "Rewarded" preferences has passed, but
        /// only once an hour has gone by since strStartDateTime. Example: started at 10:00, the
        /// method returns at 10:30 and checks at 11:05. If the saved value is missing, the default
        /// is one day ago, so it counts as expired. When not subscribed and auto mode is on, the
        /// mode is turned off and a toast is shown. Parse failures end in the catch block.
        /// </summary>
        private void CheckExpDate()
        {
            Locale locale = new Locale("ja", "JP", "JP");
            Calendar calendar = Calendar.GetInstance(locale);
            calendar.Add(CalendarField.DayOfMonth, -1);

            SimpleDateFormat dateFormat = new SimpleDateFormat("yyyy/MM/dd HH:mm:ss");
            bool blFlag = false;
            string strCheck;
            Date dtStart = new Date();

            try
            {
                Calendar calendar2 = Calendar.GetInstance(locale);
                calendar2.Time = dateFormat.Parse(strStartDateTime);
                calendar2.Add(CalendarField.Hour, 1);

                if (dtStart.CompareTo(calendar2.Time) < 0)
                {
                    return;
                }
                else
                {
                    var SettingValues = GetSharedPreferences("Rewarded", FileCreationMode.Private);
                    strCheck = SettingValues.GetString("NazoriExpDate", dateFormat.Format(calendar.Time));
                    if (!ViewModelMain.blSubs && ResultView.blNazorikesiAuto && dtStart.CompareTo(dateFormat.Parse(strCheck)) > 0)
                    {
                        ResultView.blNazorikesiAuto = false;
                        blFlag = true;
                    }
                    SettingValues.Dispose();

                    if (blFlag)
                    {
                        ToastAnywhere("モードの有効期限が切れました。");
                    }
                }
            }
            catch(Exception e)
            {
                ToastAnywhere("有効期限チェックに失敗しました" + e.Message);
            }
        }
        /// <summary>
        /// The list is recreated empty before parsing; if a stored value fails to parse, it keeps
        /// only the points read before the failure. A missing key defaults to the screen centre,
        /// for example "540,1200" on a 1080x2400 screen.
        /// </summary>
        private void SettingLoad(string strFileName)
        {
            ISharedPreferences pref = ApplicationContext.GetSharedPreferences(strFileName, FileCreationMode.Private);
            m_GachaTouchPoint = new List<Point>();

            try
            {
                string[] words;
                string strDefault = (intHardwareWidth / 2).ToString() + "," + (intHardwareHeight / 2).ToString();

                words = pref.GetString(strFileName + "0", strDefault).Split(",");
                m_GachaTouchPoint.Add(new Point(int.Parse(words[0]), int.Parse(words[1])));

                words = pref.GetString(strFileName + "1", strDefault).Split(",");
                m_GachaTouchPoint.Add(new Point(int.Parse(words[0]), int.Parse(words[1])));

                words = pref.GetString(strFileName + "2", strDefault).Split(",");
                m_GachaTouchPoint.Add(new Point(int.Parse(words[0]), int.Parse(words[1])));

                words = pref.GetString(strFileName + "3", strDefault).Split(",");
                m_GachaTouchPoint.Add(new Point(int.Parse(words[0]), int.Parse(words[1])));
            }
            catch (Exception e)
            {
                ToastAnywhere("設定ファイルの読み込みに失敗しました。" + e.Message);
            }
            finally
            {
                pref?.Dispose();
            }
        }
        /// <summary>
        /// Writes each point as "x,y" under the file name plus its index; Commit writes
        /// synchronously before the toast.
        /// </summary>
        private void SettingSave(string strFileName)
        {
            ISharedPreferences pref = ApplicationContext.GetSharedPreferences(strFileName, FileCreationMode.Private);
            ISharedPreferencesEditor editor = pref.Edit();

            try
            {
                for (int i = 0; i < m_GachaTouchPoint.Count; i++)
                {
                    editor.PutString(strFileName + i.ToString(), m_GachaTouchPoint[i].X.ToString() + "," + m_GachaTouchPoint[i].Y.ToString());
                }

                editor.Commit();
                ToastAnywhere("設定を保存しました。");
            }
            catch (Exception e)
            {
                ToastAnywhere("設定ファイルの書き込みに失敗しました。" + e.Message);
            }
            finally
            {
                pref?.Dispose();
                editor?.Dispose();
            }
        }

        /// <summary>
        /// Indexes outside 0 to 3 are ignored. The centre is the top-left plus half the marker
        /// size, for example LastTargetX 500 with width 80 gives 540.
        /// </summary>
        private void SetGachaPoint(int intMode)
        {
            try
            {
                if (intMode < 0 || intMode > 3) { return; }

                int intPointX = (LastTargetX + intTargetWidth / 2);
                int intPointY = (LastTargetY + intTargetHeight / 2);

                m_GachaTouchPoint[intMode] = new Point(intPointX, intPointY);
                GetGachaPoint(intMode+1);
            }
            catch (Exception e)
            {
                ToastAnywhere("タッチする位置の設定に失敗しました。" + e.Message);
            }
        }
        /// <summary>
        /// The inverse of SetGachaPoint: a stored X of 540 with width 80 places the window at 500.
        /// The marker size is measured again on every call, and LastTarget is reset, so confirming
        /// without a drag stores the same point again.
        /// </summary>
        private void GetGachaPoint(int intMode)
        {
            try
            {
                if (intMode < 0 || intMode > 3) { return; }

                View viewGacha = ViewGachaTarget.FindViewById(Resource.Id.viewGachaTarget);
                intTargetWidth = viewGacha.Width;
                intTargetHeight = viewGacha.Height;

                Point point = m_GachaTouchPoint[intMode];

                paramGachaTarget.X = point.X - intTargetWidth / 2;
                paramGachaTarget.Y = point.Y - intTargetHeight / 2;
                //ビューの再描画
                windowManager.UpdateViewLayout(ViewGachaTarget, paramGachaTarget);

                LastTargetX = paramGachaTarget.X;   //視点座標用
                LastTargetY = paramGachaTarget.Y;   //視点座標用
            }
            catch (Exception e)
            {
                ToastAnywhere("タッチする位置の設定に失敗しました。" + e.Message);
            }
        }

        /// <summary>
        /// 解析開始時の事前チェック
        /// </summary>
        /// <returns> 0:成功　1:失敗</returns>
        private int AnalyzeStart()
        {
            // Returns 0 unless CheckExpDate throws, in which case it shows a toast and returns 1.
            int intResult = 0;
            try
            {
                //有効期限切れチェック
                CheckExpDate();
            }
            catch (Exception e)
            {
                ToastAnywhere("解析処理中に失敗しました。" + e.Message);
                intResult = 1;
            }
            return intResult;
        }
        /// <summary>
        /// Posts to the main handler an async lambda that runs the loop on a thread-pool thread, so
        /// the sleeps do not block the UI. The first pass waits 0.5 s and taps point 0. Every later
        /// pass taps points 1, 2 and 3 after 5 s, 5 s and 2 s, a 12 s cycle. The flag is checked
        /// only between passes, so switching off lets the current pass finish; after OnDestroy the
        /// pass sends no more taps.
        /// </summary>
        public void GachaStart()
        {
            try
            {
                int intPointer = 0;

                mainHandler.Post(async () =>
                {
                    await Task.Run(() =>
                    {
                        while (blGachaNow)
                        {
                            if (!blAction)
                            {
                                blAction = true;
                                if (intPointer == 0)
                                {
                                    //スタートボタン
                                    Java.Lang.Thread.Sleep(500);
                                    SendMyAccessibilityEvent(m_GachaTouchPoint[intPointer]);
                                    intPointer = 1;
                                }
                                else
                                {
                                    Java.Lang.Thread.Sleep(5000);
                                    SendMyAccessibilityEvent(m_GachaTouchPoint[1]);

                                    Java.Lang.Thread.Sleep(5000);
                                    SendMyAccessibilityEvent(m_GachaTouchPoint[2]);

                                    Java.Lang.Thread.Sleep(2000);
                                    SendMyAccessibilityEvent(m_GachaTouchPoint[3]);
                                }
                                blAction = false;
                            }
                            else
                            {
                                //実行中は何もしない
                                break;
                            }
                        }
                        return;
                    });
                });
            }
            catch (Exception e)
            {
                ToastAnywhere("タップに失敗しました。" + e.Message);
            }
        }
        /// <summary>
        /// Fire-and-forget helpers: each sets a display time in milliseconds and a mode that picks
        /// the frame drawable, then passes them to MakeMyToast.
        /// </summary>
        public static async void ToastAnywhere(String text)
        {
            await Task.Run(() =>
            {
                MakeMyToast(global::Android.App.Application.Context, text, 2000, 0);
                return;
            });
        }
        public static async void ToastAnywhereShort(String text)
        {
            await Task.Run(() =>
            {
                MakeMyToast(global::Android.App.Application.Context, text, 700, 0);
                return;
            });
        }
        public static async void ToastAutoNow(String text)
        {
            await Task.Run(() =>
            {
                MakeMyToast(global::Android.App.Application.Context, text, 700, 1);
                return;
            });
        }
        public static async void ToastAutoEnd(String text)
        {
            await Task.Run(() =>
            {
                MakeMyToast(global::Android.App.Application.Context, text, 700, 2);
                return;
            });
        }
        /// <summary>
        /// Builds a custom toast as its own overlay window, about 13/32 of the screen height from
        /// the top (975 px on a 2400 px screen). NotTouchable lets taps pass through it. Adding and
        /// removing are both posted to the main handler, so the add always runs before the removal
        /// that follows dispTime later.
        /// </summary>
        public static void MakeMyToast(Context context, string message, long dispTime, int toastMode)
        {
            LayoutInflater inflater = LayoutInflater.From(context);
            View toastView = inflater.Inflate(Resource.Layout.toast_anywhere, null);

            TextView textView = toastView.FindViewById<TextView>(Resource.Id.AnyText);
            textView.SetText(message, TextView.BufferType.Spannable);
            textView.Background = toastMode switch
            {
                0 => global::Android.App.Application.Context.GetDrawable(Resource.Drawable.frame_outline_toast),
                1 => global::Android.App.Application.Context.GetDrawable(Resource.Drawable.frame_outline_yellow),
                2 => global::Android.App.Application.Context.GetDrawable(Resource.Drawable.frame_outline_orange),
                _ => global::Android.App.Application.Context.GetDrawable(Resource.Drawable.frame_outline_toast),
            };
            WindowManagerLayoutParams param = new WindowManagerLayoutParams(
                    ViewGroup.LayoutParams.WrapContent,
                    ViewGroup.LayoutParams.WrapContent,
                    windowManagerTypes,
                    WindowManagerFlags.LayoutInsetDecor | WindowManagerFlags.Fullscreen | WindowManagerFlags.LayoutNoLimits | WindowManagerFlags.LayoutInScreen | WindowManagerFlags.NotTouchModal | WindowManagerFlags.NotFocusable | WindowManagerFlags.NotTouchable,
                    global::Android.Graphics.Format.Translucent)
            {
                Gravity = GravityFlags.Top | GravityFlags.CenterHorizontal,
                X = 0,
                Y = intHardwareHeight * 13 / 32
            };

            Java.Lang.Runnable addTimer = new Java.Lang.Runnable(() =>
            {
                windowManager.AddView(toastView, param);
                return;
            });

            Java.Lang.Runnable delTimer = new Java.Lang.Runnable(() =>
            {
                windowManager.RemoveView(toastView);
                return;
            });

            mainHandler.Post(addTimer);
            mainHandler.PostDelayed(delTimer, dispTime);
        }

        /// <summary>
        /// アクセシビリティーの通知を起こす。
        /// </summary>
        private void SendMyAccessibilityEvent(Point point)
        {
            // Once the service is destroyed nothing is sent. Without accessibility enabled, nothing
            // is sent and a toast is shown instead.
            if (blDestroyed) { return; }
            if (mAccessibilityManager.IsEnabled)
            {
                // The point and mode reach MyAccessibilityService through its static fields before
                // the announcement event from this package is sent.
                MyAccessibilityService.mGachaTapPoint = point;
                MyAccessibilityService.m_AccessibilityMode = 1;
                AccessibilityEvent accessibilityEvent;
                // From API 33 the event is constructed directly, because Obtain is deprecated.
                if ((int)global::Android.OS.Build.VERSION.SdkInt >= 33)
                {
                    accessibilityEvent = new AccessibilityEvent();
                }
                else
                {
#pragma warning disable CA1422
                    accessibilityEvent = AccessibilityEvent.Obtain();
#pragma warning restore CA1422
                }
                accessibilityEvent.EventType = EventTypes.Announcement;
                accessibilityEvent.PackageName = ApplicationContext.PackageName;
                mAccessibilityManager.SendAccessibilityEvent(accessibilityEvent);
            }
            else
            {
                ToastAnywhere("アクセシビリティーが有効になっていないためタッチ支援モードは機能していません。");
            }
        }

        /// <summary>
        /// Binding is not supported; the service is only started.
        /// </summary>
        public override IBinder OnBind(Intent intent)
        {
            return null;
        }
    }
}
