/*
 * Runs the foreground service that hosts the helper's floating panels and owns the screen-capture
 * pipeline. OnStartCommand reads the projection consent, screen density and start time from the
 * launching intent, then measures the screen and system bars. It creates an ImageReader at full
 * hardware size, opens a MediaProjection, and points a VirtualDisplay that mirrors the screen at
 * that reader. OverlayView inflates eleven panels, wires their buttons and drag handlers, loads
 * saved settings and areas, then ParamSetting and UpdateWindowManager build each panel's window
 * parameters and attach them. Most state is static so other parts of the program can reach the
 * views, reader and measurements; OnDestroy detaches the panels and releases capture resources.
 */
using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Graphics.Text;
using Android.Hardware.Display;
using Android.Media;
using Android.Media.Projection;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Views.Accessibility;
using Android.Widget;
using AndroidX.AppCompat.View;
using AndroidX.Preference;
using Com.Googlecode.Tesseract.Android;
using System;
using static Android.Graphics.BitmapFactory;
using System.Threading;
using static Android.Content.Intent;
using Android.Net;
using Java.Lang;
using static Android.Graphics.Bitmap;
using Rect = Android.Graphics.Rect;
using Google.MLKit.Vision.Text;
using Google.MLKit.Vision.Text.Japanese;
using Android.InputMethodServices;


namespace PuyottoAnlyzer
{
    [Service(Name = "com.qualetix.puyottoanlyzer.LayerService")]

    public partial class LayerService : Service, View.IOnTouchListener
    {
        #region //#### オーバレイ用Viewの宣言
        /// <summary>操作メニューのオーバレイ用View</summary>
        public static View overLayView;
        /// <summary>結果のオーバレイ用View</summary>
        public static View overLayResult;
        /// <summary>設定メニューのオーバレイ用View</summary>
        public static View overLaySetting;
        /// <summary>画面倍率設定メニューのオーバレイ用View</summary>
        public static View overLayScaling;
        /// <summary>結果表示枠固定メニューのオーバレイ用View</summary>
        public static View overLayLock;
        /// <summary>ぷよ配置認識領域設定メニューのオーバレイ用View</summary>
        public static View overLayPuyoArea;
        /// <summary>盤面消費認識領域設定メニューのオーバレイ用View</summary>
        public static View overLayTraceNumArea;
        /// <summary>設定変更メニューのオーバレイ用View</summary>
        public static View overLayChange;
        /// <summary>プリセットメニューのオーバレイ用View</summary>
        public static View overLayPreset;
        /// <summary>保存メニューのオーバレイ用View</summary>
        public static View overLayManualSave;
        /// <summary>切替メニューのオーバレイ用View</summary>
        public static View overLayChangeMenu;
        #endregion


        /// <summary>オーバレイ用WindowManager</summary>
        static IWindowManager windowManager;

        /// <summary>操作メニュー用のレイアウト位置</summary>
        static WindowManagerLayoutParams paramMain;
        /// <summary>結果表示用のレイアウト位置</summary>
        static WindowManagerLayoutParams paramResult;
        /// <summary>設定メニュー用のレイアウト位置</summary>
        static WindowManagerLayoutParams paramSetting;
        /// <summary>画面倍率設定メニュー用のレイアウト位置</summary>
        static WindowManagerLayoutParams paramScaling;
        /// <summary>結果表示枠固定メニュー用のレイアウト位置</summary>
        static WindowManagerLayoutParams paramLock;
        /// <summary>ぷよ配置認識領域設定メニュー用のレイアウト位置</summary>
        static WindowManagerLayoutParams paramPuyoArea;
        /// <summary>盤面消費認識領域設定メニュー用のレイアウト位置</summary>
        static WindowManagerLayoutParams paramTraceNumArea;
        /// <summary>設定切替メニュー用のレイアウト位置</summary>
        static WindowManagerLayoutParams paramChange;
        /// <summary>プリセットメニュー用のレイアウト位置</summary>
        static WindowManagerLayoutParams paramPreset;
        /// <summary>保存メニュー用のレイアウト位置</summary>
        static WindowManagerLayoutParams paramManualSave;
        /// <summary>切替メニュー用のレイアウト位置</summary>
        static WindowManagerLayoutParams paramChangeMenu;

        /// <summary>オーバーレイViewの種類</summary>
        static WindowManagerTypes windowManagerTypes;

        /// <summary>デバイスの画面密度</summary>
        int screenDensity;

        /// <summary>画面取得用ImageReader</summary>
        public static ImageReader imageReader;
        /// <summary>ハードウェア幅</summary>
        public static int intHardwareWidth;
        /// <summary>ハードウェア高さ</summary>
        public static int intHardwareHeight;
        /// <summary>結果表示用</summary>
        public static ResultView resultView;

        /// <summary>
        /// Inner layout of the lock panel, found in OverlayView; it receives LockLayout_Touch.
        /// </summary>
        public LinearLayout lockLayout;

        /// <summary>
        /// Inner layout of the puyo-area panel; its tvSize and tvPosition children carry the touch
        /// handlers.
        /// </summary>
        public LinearLayout puyoAreaLayout;

        /// <summary>
        /// Inner layout of the trace-number panel; it holds tvTraceNumPosition.
        /// </summary>
        public LinearLayout traceNumAreaLayout;

        /// <summary>
        /// Inner layout of the change panel; it receives ChangeLayout_Touch.
        /// </summary>
        public LinearLayout changeLayout;

        public LinearLayout presetLayout;

        public LinearLayout manualSaveLayout;

        public LinearLayout changeMenuLayout;

        /// <summary>
        /// tvSize and tvPosition belong to the puyo-area panel; tvTraceNumPosition is a different
        /// view that reuses the tvPosition id inside the trace-number panel.
        /// </summary>
        public TextView tvSize;
        public TextView tvPosition;
        public TextView tvTraceNumPosition;

        /// <summary>表示設定</summary>
        public static bool[] DispStates;
        /// <summary>ぷよぷよぷよ通対応ぬきじゃない場合の表示設定</summary>
        public static bool[] DispStatesNurikae;
        #region// OCR解析更新時以外の固定値
        /// <summary>おじゃまぷよの種類</summary>
        public static string strPuyoShurui;
        /// <summary>おじゃまぷよ認識最大個数</summary>
        public static string strMaxNazori;
        /// <summary>連鎖の数字の色</summary>
        public static string strRensaColor;
        /// <summary>計算結果表示の倍率</summary>
        public static string strRensaKeisu;
        /// <summary>計算結果表示の倍率</summary>
        public static string strDoujiKeisu;
        /// <summary>別途計算の優先度</summary>
        public static int intYusen;
        /// <summary>平均色の小数部分を何桁まで有効にするかを計算する処理のために変換した数値(100倍)</summary>
        public static int intAverageColor;
        #endregion
        #region// OCR解析更新時以外のTEMP
        /// <summary>変更する光度</summary>
        static int intChangeColor;
        #endregion
        #region// 画像準備

        public static string m_strNazoriNinshikiMethod;

        public static string m_strScreenShotSave;
        #endregion

        /// <summary>ステータスバーの高さ</summary>
        public static int intStatusBarHeight;
        /// <summary>ナビゲーションバーの高さ</summary>
        public static int intNavigationBarHeight;
        /// <summary>
        /// Holds the status-bar preference read in GetSystemBarHeight: "from_pixel", "on", or
        /// anything else, which counts as off.
        /// </summary>
        static string strGetStatusBarOnOff;

        /// <summary>エラー set_string_arrayを使うのでラベルはリソースに追加していない
        private const int ERR_GET_SCREEN_SHOT = 1;/// <summary>エラー set_string_arrayを使うのでラベルはリソースに追加していない
        /// <summary>
        /// The error codes are plain ints: 1 to 6 are specific failures and 99 is the catch-all.
        /// </summary>
        private const int ERR_NOT_SAVE = 2;/// <summary>エラー set_string_arrayを使うのでラベルはリソースに追加していない
        private const int ERR_NOT_RESULT = 3;/// <summary>エラー set_string_arrayを使うのでラベルはリソースに追加していない
        private const int ERR_BAD_ANALYZE = 4;/// <summary>エラー set_string_arrayを使うのでラベルはリソースに追加していない
        private const int ERR_BAD_AREA = 5;/// <summary>エラー set_string_arrayを使うのでラベルはリソースに追加していない
        private const int ERR_NOT_ANALYZE = 6;/// <summary>エラー set_string_arrayを使うのでラベルはリソースに追加していない
        private const int ERR = 99;

        /// <summary> ロングタッチの開始X座標</summary>
        private int downX;
        /// <summary> ロングタッチのタイマー タイムアウトで範囲選択モード</summary>
        private System.Timers.Timer timer;

        /// <summary>
        /// Copied from the "StartDateTime" extra on every OnStartCommand; it is null if the extra
        /// is absent.
        /// </summary>
        static string strStartDateTime;
        #region// 画像準備値
        /// <summary>単純アクセシビリティ</summary>
        public static AccessibilityManager mAccessibilityManager;

        /// <summary>スクリーンキャプチャ取得用</summary>
        static MediaProjection mMediaProjection;
        /// <summary>スクリーンキャプチャ取得用</summary>
        static MediaProjectionManager mMediaProjectionManager;
        /// <summary>スクリーン描画用</summary>
        static VirtualDisplay mVirtualDisplay;
        #endregion

        /// <summary>撮影スタートボタンの長押しか、撮影終了トグルボタンがボタンか</summary>
        static bool blSubs;

        #region// Tesseractの初期化
        /// <summary>
        /// Tesseract engine handles, created in TessBaseAPIInit during OnCreate and shared
        /// statically.
        /// </summary>
        private static TessBaseAPI mTessBaseAPI;
        private static TessBaseAPI mTessBaseAPIJpn;
        #endregion

        #region// Serviceのonstartの準備
        /// <summary>
        /// mResultCode comes from the "code" extra, defaulting to -1, and mResultData from the
        /// "data" extra. Only mResultData is passed to SetUpMediaProjection.
        /// </summary>
        static int mResultCode;
        static Intent mResultData;
        #endregion

        #region// メニュー切り替え時の値
        int _ox;
        int _oy;
        float o_x;
        float o_y;
        #endregion

        #region// 他のパートから使う値と処理
        /// <summary>メインスレッド（ルーパー）への投稿用</summary>
        static readonly Handler h = new Handler(Looper.MainLooper);

        /// <summary>
        /// Modes unlocked by a reward or a purchase, set by ViewModelHome before the service
        /// starts; CheckExpDate switches them off when they expire.
        /// </summary>
        public static bool blHeartDelMode;
        public static bool blHeartNotDelMode;
        public static bool blHeartNotNazoriMode;
        public static bool blPrizmDelMode;
        public static bool blPrizmNotNazoriMode;
        public static bool blChancePuyoDelMode;
        public static bool blChancePuyoNotNazoriMode;
        public static bool blOjamaPuyoDelMode;
        public static bool blNazorikesiAutoNinshikiMode;
        public static bool blAutoAnalyzeMode;
        public static bool blNurikaeSupportMode;
        public static bool blDoujiDelMode;
        public static bool blOneChainMode;
        public static bool blNazoriSupportMode;
        /// <summary>全消し優先</summary>
        public static bool blAllDel;

        /// <summary>配色変更の編集モード（0:なし 1:色変更 2:消す 3:消さない）</summary>
        int intChangeMode;
        /// <summary>盤面の読み取り</summary>
        PuyoInfo mPuyoInfo = new PuyoInfo();
        /// <summary>なぞり順の探索</summary>
        NazoriAnalyzeAI mNazoriAnalyzeAI = new NazoriAnalyzeAI();

        /// <summary>リアルタイム解析のティックが解析中（多重実行の防止）</summary>
        bool blTimerAnalyzeNow;
        /// <summary>サポートモードで次のティックに画面を確かめる</summary>
        bool blTimerNazoriOK;
        /// <summary>盤面・ネクストが前回の読み取りと同じか（今回と前回のティック）</summary>
        bool blSame;
        bool blNextSame;
        bool blBeforeSame;
        bool blBeforeNextSame;
        /// <summary>画面の状態（0:通常 1:チャンス 2:暗転）の今回と前回</summary>
        int intTiming;
        int intBeforeTiming;
        /// <summary>前回の盤面(48)とネクスト(8)</summary>
        int[] BeforePuyoColors;
        int[] BeforeNextPuyoColors;
        /// <summary>ティックの解析を行うのはこのサービス自身</summary>
        LayerService pActivity => this;

        /// <summary>ティック1回分の解析をUIスレッドの外で行い、結果コードを返す</summary>
        public Task<int> TimerMode(int intMode)
        {
            return Task.Run(() => AnalyzeStart(intMode));
        }

        /// <summary>
        /// Normal-mode counterpart of TimerAnalyzeNG: 0 (analysed or skipped), 3 (no route) and
        /// 4 (too little damage) keep the loop running; the other codes stop it with
        /// TimerAnalyzeNG's toasts.
        /// </summary>
        private bool TimerAnalyzeStopTogu(int intResult)
        {
            switch (intResult)
            {
                case 0:
                case ERR_NOT_RESULT:
                case ERR_BAD_ANALYZE:
                    return true;
                default:
                    return TimerAnalyzeNG(intResult);
            }
        }

        /// <summary>
        /// The latest screen image as an ARGB_8888 bitmap in screen pixels, or null when there is
        /// none. The RGBA rows carry padding up to RowStride, so the copy is made at the padded
        /// width and then cut to the screen size.
        /// </summary>
        public Bitmap GetScreenshot()
        {
            Android.Media.Image image = imageReader.AcquireLatestImage();
            if (image == null)
            {
                return null;
            }
            Android.Media.Image.Plane plane = image.GetPlanes()[0];
            Bitmap bitmapPadded = Bitmap.CreateBitmap(plane.RowStride / plane.PixelStride, image.Height, Bitmap.Config.Argb8888);
            bitmapPadded.CopyPixelsFromBuffer(plane.Buffer);
            image.Close();
            Bitmap bitmap = Bitmap.CreateBitmap(bitmapPadded, 0, 0, intHardwareWidth, intHardwareHeight);
            bitmapPadded.Dispose();
            return bitmap;
        }

        /// <summary>デバッグ用に画像をアプリのフォルダへPNGで保存</summary>
        void SaveToFile(Bitmap bitmap)
        {
            using (System.IO.Stream stream = System.IO.File.Create(FilesDir + "/screenshot_" + DateTime.Now.ToString("yyyyMMdd_HHmmss_fff") + ".png"))
            {
                bitmap.Compress(Bitmap.CompressFormat.Png, 100, stream);
            }
        }

        public static void ToastAnywhere(string text)
        {
            h.Post(new Java.Lang.Runnable(() => MakeMyToast(global::Android.App.Application.Context, text, 2000)));
        }

        public static void ToastAnywhereShort(string text)
        {
            h.Post(new Java.Lang.Runnable(() => MakeMyToast(global::Android.App.Application.Context, text, 700)));
        }

        /// <summary>
        /// Shows the text in its own toast_anywhere overlay window for dispTime milliseconds, as
        /// LayerServiceForGacha.MakeMyToast does. It runs on the looper (the two callers above post
        /// it to h), so they may be called from any thread.
        /// </summary>
        static void MakeMyToast(Context context, string message, long dispTime)
        {
            View toastView = LayoutInflater.From(context).Inflate(Resource.Layout.toast_anywhere, null);
            TextView textView = toastView.FindViewById<TextView>(Resource.Id.AnyText);
            textView.SetText(message, TextView.BufferType.Spannable);
            textView.Background = context.GetDrawable(Resource.Drawable.frame_outline_toast);
            WindowManagerLayoutParams param = new WindowManagerLayoutParams(
                    ViewGroup.LayoutParams.WrapContent,
                    ViewGroup.LayoutParams.WrapContent,
                    windowManagerTypes,
                    WindowManagerFlags.LayoutInsetDecor | WindowManagerFlags.Fullscreen | WindowManagerFlags.LayoutNoLimits | WindowManagerFlags.LayoutInScreen | WindowManagerFlags.NotTouchModal | WindowManagerFlags.NotFocusable | WindowManagerFlags.NotTouchable,
                    Android.Graphics.Format.Translucent)
            {
                Gravity = GravityFlags.Top | GravityFlags.CenterHorizontal,
                X = 0,
                Y = intHardwareHeight * 13 / 32
            };
            windowManager.AddView(toastView, param);
            h.PostDelayed(new Java.Lang.Runnable(() => windowManager.RemoveView(toastView)), dispTime);
        }

        /// <summary>アクセシビリティーの通知を起こす（resultView.BestNodeをなぞらせる）</summary>
        private void SendMyAccessibilityEvent()
        {
            if (mAccessibilityManager.IsEnabled)
            {
                // The gacha service leaves the mode at 1, so tracing mode is set back each time.
                MyAccessibilityService.m_AccessibilityMode = 0;
                AccessibilityEvent accessibilityEvent;
                if ((int)Android.OS.Build.VERSION.SdkInt >= 33)
                {
                    accessibilityEvent = new AccessibilityEvent();
                }
                else
                {
                    accessibilityEvent = AccessibilityEvent.Obtain();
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
        /// Releases the virtual display when the projection is stopped; AnalyzeStart sets it up
        /// again while mVirtualDisplay is null.
        /// </summary>
        class MediaProjectionCallback : MediaProjection.Callback
        {
            public override void OnStop()
            {
                if (mVirtualDisplay != null)
                {
                    mVirtualDisplay.Release();
                    mVirtualDisplay = null;
                }
            }
        }

        /// <summary>Binding is not supported; the service is only started.</summary>
        public override IBinder OnBind(Intent intent)
        {
            return null;
        }

        /// <summary>Nothing registers this service as a touch listener, so a touch is never consumed here.</summary>
        public bool OnTouch(View v, MotionEvent e)
        {
            return false;
        }
        #endregion

        /// <summary>ライフサイクル イベントで、最初のときだけ実行されます。</summary>
        /// <summary>他のActivityと同様にサービス イベントを定義できますが、</summary>
        /// <summary>Android ランタイムによって、適切なハンドラーが呼び出されます。</summary>
        public override void OnCreate()
        {
            // A failure here is only shown as a toast; the service keeps running, and
            // OnStartCommand still runs afterwards.
            try
            {
                base.OnCreate();
                mAccessibilityManager = (AccessibilityManager)GetSystemService(AccessibilityService);
                // From API 26, apps may only add overlays of type ApplicationOverlay; SystemAlert
                // is kept for older versions.
                if ((int)Android.OS.Build.VERSION.SdkInt >= 26) //Android 8.0 O
                {
                    windowManagerTypes = WindowManagerTypes.ApplicationOverlay;
                }
                else
                {
                    windowManagerTypes = WindowManagerTypes.SystemAlert;
                }
                // Runs once per service instance, so the OCR engines exist before any capture is
                // taken.
                TessBaseAPIInit(ApplicationContext);
            }
            catch (System.Exception ex)
            {
                Toast.MakeText(ApplicationContext, "サービス開始に失敗しました" + ex.Message, ToastLength.Long).Show();
            }
        }

        /// <summary>
        /// Builds the path &lt;files&gt;/tesseract/. Tesseract's Init expects the language data in
        /// a tessdata folder below this path.
        /// </summary>
        public void TessBaseAPIInit(Context context)
        {
            string dataPath = context.FilesDir + "/tesseract" + "/";
            mTessBaseAPI = new TessBaseAPI();
            mTessBaseAPI.Init(dataPath, "eng");
            mTessBaseAPIJpn = new TessBaseAPI();
            mTessBaseAPIJpn.Init(dataPath, "jpn");
        }

        /// <summary>Serviceの初期化時の処理</summary>
        public override StartCommandResult OnStartCommand(Intent intent, [GeneratedEnum] StartCommandFlags flags, int startId)
        {
            // All start-up steps share one try, so a throw in any step skips every later step,
            // including showing the overlays.
            try
            {
                if ((int)Android.OS.Build.VERSION.SdkInt >= 26) //Android 8.0 O
                {
                    // StartForeground is called inside here before SetUpMediaProjection. Recent
                    // Android versions grant a projection only to a service that is already in the
                    // foreground with the media-projection type.
                    CreateNotificationChannel(intent);
                }

                mResultCode = intent.GetIntExtra("code", -1);
                // 他画面から受け取った ResultData
                // OS の API レベルに合わせた "GetParcelableExtra" を取得します。
                if ((int)Android.OS.Build.VERSION.SdkInt >= 33)
                {
                    // The runtime check lets the platform analyzer accept the typed API 33
                    // overload of GetParcelableExtra.
                    if (OperatingSystem.IsAndroidVersionAtLeast(33))
                    {
                        mResultData = (Intent)intent.GetParcelableExtra("data", Class.FromType(typeof(Intent)));
                    }
                }
                else if (!OperatingSystem.IsAndroidVersionAtLeast(33))
                {
                    // Below API 33, the untyped overload is used, and its result is cast to
                    // Intent.
                    mResultData = (Intent)intent.GetParcelableExtra("data");
                }

                // The density comes from the launching screen, with 0 if it is missing, and is
                // later passed to the VirtualDisplay.
                screenDensity = intent.GetIntExtra("DensityDpi", 0);
                strStartDateTime = intent.GetStringExtra("StartDateTime");
                // JavaCast is needed because GetSystemService returns a Java object rather than
                // the IWindowManager interface. windowManager must be set before GetScreenSize,
                // which reads from it.
                windowManager = GetSystemService(WindowService).JavaCast<IWindowManager>();
                GetSystemBarHeight("pref");
                GetScreenSize();
                // The reader matches the hardware size so captured frames map one to one to screen
                // pixels. With maxImages set to 1, only one frame is held at a time. It must exist
                // before SetUpVirtualDisplay, which uses its Surface.
                imageReader = ImageReader.NewInstance(intHardwareWidth, intHardwareHeight, ImageFormatType.Rgba8888, 1); // PixelFormat.Rgba8888=1
                blSubs = intent.GetBooleanExtra("blSubs", false);
                // The order is fixed: the projection must exist before the virtual display, and
                // capture is ready before the panels appear.
                SetUpMediaProjection(ApplicationContext, mResultData);
                SetUpVirtualDisplay();
                OverlayView();
            }
            catch (System.Exception ex)
            {
                Toast.MakeText(ApplicationContext, "サービス起動に失敗しました" + ex.Message, ToastLength.Long).Show();
            }
            // NotSticky means the system does not recreate the service after killing it. A restart
            // would lack the projection data that only this intent carries.
            return StartCommandResult.NotSticky;

        }

        /// <summary>
        /// Writes intHardwareWidth and intHardwareHeight, chosen by API level and the screen-size
        /// preference, whose default is "new_method".
        /// </summary>
        void GetScreenSize()
        {
            if ((int)Android.OS.Build.VERSION.SdkInt >= 30)
            {
                if (PreferenceManager.GetDefaultSharedPreferences(this).GetString(GetString(Resource.String.edit_preset_screen_get_size), "new_method") == "new_method")
                {
                    if (OperatingSystem.IsAndroidVersionAtLeast(30))
                    {
                        // CurrentWindowMetrics.Bounds covers the whole window area, including the
                        // status and navigation bars. For example, a 1080x2400 phone gives 1080
                        // and 2400 here.
                        WindowMetrics metrics = windowManager.CurrentWindowMetrics;
                        Rect bounds = metrics.Bounds;
                        intHardwareWidth = bounds.Width();
                        intHardwareHeight = bounds.Height();
                    }
                }
                else
                {
                    // The user chose the legacy display calls, deprecated from API 30 but still
                    // working there, so the analyzer warning is suppressed for them.
#pragma warning disable CA1422
                    DisplayMetrics realMetrics = new DisplayMetrics();
                    windowManager.DefaultDisplay.GetRealMetrics(realMetrics);
                    Point realSize = new Point();
                    windowManager.DefaultDisplay.GetRealSize(realSize);
#pragma warning restore CA1422
                    intHardwareWidth = realSize.X;
                    intHardwareHeight = realSize.Y;
                }
            }
            else
            {
                // Below API 30, GetRealSize gives the full physical display size, bars included,
                // matching what the projection captures.
                if (!OperatingSystem.IsAndroidVersionAtLeast(30))
                {
                    DisplayMetrics realMetrics = new DisplayMetrics();
                    windowManager.DefaultDisplay.GetRealMetrics(realMetrics);
                    Point realSize = new Point();
                    windowManager.DefaultDisplay.GetRealSize(realSize);
                    intHardwareWidth = realSize.X;
                    intHardwareHeight = realSize.Y;
                }
            }
        }

        /// <summary>
        /// This overload takes the status-bar height either from the saved preference file or from
        /// the intent's "StatusBarHeight" extra. The navigation-bar height always comes from the
        /// intent, and both extras default to 0.
        /// </summary>
        void GetSystemBarHeight(Intent intent, string strFileName)
        {
            strGetStatusBarOnOff = PreferenceManager.GetDefaultSharedPreferences(this).GetString(GetString(Resource.String.edit_preset_status_bar_height_on_off), "off");

            if (strGetStatusBarOnOff == "from_pixel")
            {
                // The height is stored under "StatusBarHeight" in the named private preference
                // file; it reads 0 if never saved.
                intStatusBarHeight = ApplicationContext.GetSharedPreferences(strFileName, FileCreationMode.Private).GetInt("StatusBarHeight", 0);
            }
            else
            {
                intStatusBarHeight = intent.GetIntExtra("StatusBarHeight", 0);
            }
            intNavigationBarHeight = intent.GetIntExtra("NavigationBarHeight", 0);
        }
        /// <summary>
        /// This overload, called from OnStartCommand with "pref", supports three modes: saved
        /// value, system resource, or 0.
        /// </summary>
        void GetSystemBarHeight( string strFileName)
        {
            strGetStatusBarOnOff = PreferenceManager.GetDefaultSharedPreferences(this).GetString(GetString(Resource.String.edit_preset_status_bar_height_on_off), "off");

            int intResourceId = 0;

            if (strGetStatusBarOnOff == "from_pixel")
            {
                intStatusBarHeight = ApplicationContext.GetSharedPreferences(strFileName, FileCreationMode.Private).GetInt("StatusBarHeight", 0);
            }
            else if (strGetStatusBarOnOff == "on")
            {
                // Looks up the framework dimension status_bar_height. If the id is 0,
                // intStatusBarHeight keeps whatever value the static field already held.
                intResourceId = this.Resources.GetIdentifier("status_bar_height", "dimen", "android");
                if (intResourceId > 0)
                {
                    intStatusBarHeight = this.Resources.GetDimensionPixelSize(intResourceId);
                }
            }
            else
            {
                // "off", and any value not matched above, disables status-bar compensation.
                intStatusBarHeight = 0;
            }

            // The navigation-bar height is always read from the framework resource, whatever the
            // status-bar mode.
            intResourceId = this.Resources.GetIdentifier("navigation_bar_height", "dimen", "android");
            intNavigationBarHeight = this.Resources.GetDimensionPixelSize(intResourceId);
        }

        /// <summary>API O 以上の場合、通知チャンネルの作成が必要</summary>
        void CreateNotificationChannel(Intent intent)
        {
            try
            {
                Context context = ApplicationContext;
                // The channel id "default" must match the id given to Notification.Builder below,
                // or the notification cannot be posted.
                string CHANNEL_ID = "default";
                string name = context.GetString(Resource.String.app_name);
                // A tap on the notification opens the main activity. Immutable is required for
                // PendingIntents from API 31.
                PendingIntent pendingIntent = PendingIntent.GetActivity(context, 0, new Intent(context, typeof(MainActivity)), PendingIntentFlags.Immutable);
                var notificationManager = (NotificationManager)context.GetSystemService(NotificationService);
                // Importance None together with the silenced sound and vibration keeps the
                // required notification from interrupting play.
                NotificationChannel channel = new NotificationChannel(CHANNEL_ID, name, NotificationImportance.None);
                // サウンドとバイブレーションを停止する場合
                channel.SetSound(null, null);
                channel.EnableVibration(false);
                // If the NotificationManager is null, StartForeground is never called, and the
                // later projection setup runs without a foreground service.
                if (notificationManager != null)
                {
                    notificationManager.CreateNotificationChannel(channel);
                    Notification.Builder builder = new Notification.Builder(context, CHANNEL_ID);
                    builder.SetContentTitle(name);
                    builder.SetContentText("APPLICATION_OVERLAY");
                    builder.SetAutoCancel(true);
                    builder.SetContentIntent(pendingIntent);
                    builder.SetWhen(global::Java.Lang.JavaSystem.CurrentTimeMillis());

                    // From API 29, the foreground type must say media projection to match the
                    // capture this service performs.
                    if (OperatingSystem.IsAndroidVersionAtLeast(29))
                    {
                        // The notification id 1 is fixed; it only needs to be non-zero for
                        // StartForeground.
                        StartForeground(1, builder.Build(), ForegroundService.TypeMediaProjection);
                    }
                    else
                    {
                        StartForeground(1, builder.Build());
                    }
                }
            }
            catch (System.Exception ex)
            {
                // A failure is reported through ToastAnywhere and is not rethrown, so
                // OnStartCommand goes on with the projection setup.
                ToastAnywhere("通知チャンネル作成に失敗しました" + ex.Message);

            }
        }

        /// <summary>サービス終了中に呼ばれる</summary>
        public override void OnDestroy()
        {
            // Each panel that was inflated is detached from the window manager before the capture
            // and layout objects are released.
            base.OnDestroy();

            if (overLayView != null)
            {
                windowManager.RemoveView(overLayView);
            }

            if (overLayResult != null)
            {
                windowManager.RemoveView(overLayResult);
            }

            if (overLaySetting != null)
            {
                windowManager.RemoveView(overLaySetting);
            }

            if (overLayScaling != null)
            {
                windowManager.RemoveView(overLayScaling);
            }

            if (overLayLock != null)
            {
                windowManager.RemoveView(overLayLock);
            }

            if (overLayPuyoArea != null)
            {
                windowManager.RemoveView(overLayPuyoArea);
            }
            if (overLayTraceNumArea != null)
            {
                windowManager.RemoveView(overLayTraceNumArea);
            }

            if (overLayChange != null)
            {
                windowManager.RemoveView(overLayChange);
            }

            if (overLayPreset != null)
            {
                windowManager.RemoveView(overLayPreset);
            }

            if (overLayManualSave != null)
            {
                windowManager.RemoveView(overLayManualSave);
            }

            if (overLayChangeMenu != null)
            {
                windowManager.RemoveView(overLayChangeMenu);
            }

            // Stopping the projection ends all capture into imageReader.
            TearDownMediaProjection();

            // The long-touch timer is stopped and disposed so a pending timeout cannot fire after
            // the service is gone.
            if (timer != null)
            {
                timer.Stop();
                timer.Dispose();
                timer = null;
            }

            // Dispose here releases only the managed wrappers of the window manager and layout
            // parameters; the views were detached above.
            if (windowManager != null)
            {
                windowManager.Dispose();
            }

            if (paramMain != null)
            {
                paramMain.Dispose();
            }

            if (paramResult != null)
            {
                paramResult.Dispose();
            }

            if (paramSetting != null)
            {
                paramSetting.Dispose();
            }

            if (paramScaling != null)
            {
                paramScaling.Dispose();
            }

            if (paramLock != null)
            {
                paramLock.Dispose();
            }

            if (paramPuyoArea != null)
            {
                paramPuyoArea.Dispose();
            }

            if (paramTraceNumArea != null)
            {
                paramTraceNumArea.Dispose();
            }

            if (paramChange != null)
            {
                paramChange.Dispose();
            }

            if (paramPreset != null)
            {
                paramPreset.Dispose();
            }

            if (paramManualSave != null)
            {
                paramManualSave.Dispose();
            }

            if (paramChangeMenu != null)
            {
                paramChangeMenu.Dispose();
            }

            // Close releases the reader's image buffers; Dispose then frees the managed peer.
            if (imageReader != null)
            {
                imageReader.Close();
                imageReader.Dispose();
            }

            if (lockLayout != null)
            {
                lockLayout.Dispose();
            }

            if (puyoAreaLayout != null)
            {
                puyoAreaLayout.Dispose();
            }

            if (traceNumAreaLayout != null)
            {
                traceNumAreaLayout.Dispose();
            }

            if (changeLayout != null)
            {
                changeLayout.Dispose();
            }

            if (presetLayout != null)
            {
                presetLayout.Dispose();
            }

            if (manualSaveLayout != null)
            {
                manualSaveLayout.Dispose();
            }

            if (changeMenuLayout != null)
            {
                changeMenuLayout.Dispose();
            }
        }

        /// <summary>MediaProjetionの初期化</summary>
        public static void SetUpMediaProjection(Context context, Intent mResultData)
        {
            // This method is static and takes a Context, so it needs no service instance.
            mMediaProjectionManager = (MediaProjectionManager)context.GetSystemService(MediaProjectionService);
            // -1 is Activity.RESULT_OK, passed as a fixed value. mResultData must be the consent
            // result the user granted, or no projection is returned.
            mMediaProjection = mMediaProjectionManager.GetMediaProjection(-1, mResultData);
            // A callback must be registered before CreateVirtualDisplay; Android 14 and later
            // throw without it.
            mMediaProjection.RegisterCallback(new MediaProjectionCallback(), h);
        }

        /// <summary>画面取得を終了させます。</summary>
        void TearDownMediaProjection()
        {
            // mMediaProjection is cleared after Stop, so a second call does nothing.
            if (mMediaProjection != null)
            {
                mMediaProjection.Stop();
                mMediaProjection = null;
            }
        }

        /// <summary>画面描画用の VirtualDisplay を作成</summary>
        void SetUpVirtualDisplay()
        {
            // Mirrors the full screen at hardware size and device density into imageReader's
            // Surface. It needs both mMediaProjection and imageReader to be set first.
            mVirtualDisplay = mMediaProjection.CreateVirtualDisplay("ScreenCapture",
                intHardwareWidth, intHardwareHeight, screenDensity, DisplayFlags.Round,
                imageReader.Surface, null, null);
        }

        /// <summary>画像取得停止</summary>
        void StopScreenCapture()
        {
            // The null check and the reset below let this be called repeatedly without error.
            if (mVirtualDisplay == null)
                return;

            mVirtualDisplay.Release();
            mVirtualDisplay = null;
        }

        public void OverlayView()
        {
            try
            {
                // オーバーレイのレイアウトを設定します。
                // xml設定中のContextThemeWrapperを無効化、するためにここでstyle定義します
                LayoutInflater overLayInflator = LayoutInflater.From(new AndroidX.AppCompat.View.ContextThemeWrapper(ApplicationContext, Resource.Style.PuyottoAnlyzer_Theme));
                // Each panel is inflated with no parent, because its size and position come from
                // the WindowManager parameters built in ParamSetting.
                overLayView = overLayInflator.Inflate(Resource.Layout.overlay_main, null);
                overLayResult = overLayInflator.Inflate(Resource.Layout.overlay_result, null);
                overLaySetting = overLayInflator.Inflate(Resource.Layout.overlay_setting, null);
                overLayScaling = overLayInflator.Inflate(Resource.Layout.overlay_scaling, null);
                overLayLock = overLayInflator.Inflate(Resource.Layout.overlay_lock, null);
                overLayPuyoArea = overLayInflator.Inflate(Resource.Layout.overlay_puyo_area, null);
                overLayTraceNumArea = overLayInflator.Inflate(Resource.Layout.overlay_trace_num_area, null);
                overLayChange = overLayInflator.Inflate(Resource.Layout.overlay_change, null);
                overLayPreset = overLayInflator.Inflate(Resource.Layout.overlay_preset, null);
                overLayManualSave = overLayInflator.Inflate(Resource.Layout.overlay_manual_save, null);
                overLayChangeMenu = overLayInflator.Inflate(Resource.Layout.overlay_change_menu, null);

                //保存ボタン
                overLayView.FindViewById(Resource.Id.fab_camera_auto).Click += LayerService_Click_Auto;
                // The automatic camera button handles both a tap and a long press, with separate
                // handlers.
                overLayView.FindViewById(Resource.Id.fab_camera_auto).LongClick += LayerService_LongClick_Auto;
                // 開始ボタンイベント
                overLayView.FindViewById(Resource.Id.fab_camera).Click += LayerService_Click_Start;
                overLayView.FindViewById(Resource.Id.fab_camera).LongClick += LayerService_LongClick;
                // 停止ボタンイベント
                overLayView.FindViewById(Resource.Id.fab_close).Click += LayerService_Click_Stop;
                // クリアボタンイベント
                overLayView.FindViewById(Resource.Id.fab_clear).Click += LayerService_Click_Clear;
                // A long press on the clear button switches the view mode instead of clearing.
                overLayView.FindViewById(Resource.Id.fab_clear).LongClick += LayerService_LongClick_ViewMode;
                // 設定ボタンイベント
                overLayView.FindViewById(Resource.Id.fab_setting).Click += LayerService_Click_Setting;
                //オーバレイメニュー操作
                overLayScaling.FindViewById(Resource.Id.fab_save).Click += LayerService_Click_Scaling;
                overLayScaling.FindViewById(Resource.Id.fab_lock).Click += LayerService_Click_Lock;
                overLayScaling.FindViewById(Resource.Id.fab_change).Click += LayerService_Click_Change;
                overLayScaling.FindViewById(Resource.Id.fab_preset).Click += LayerService_Click_Preset;

                // 撮影スタートボタン起動時と撮影停止ボタン起動時の切り替え（2種類のオーバレイ）
                if (NazoriAnalyzeAI.blAutoAnalyzeMode)
                {
                    overLayView.FindViewById(Resource.Id.fab_camera).Visibility = ViewStates.Gone;//停止tトグルボタンがシングルタップの場合
                }
                else
                {
                    overLayView.FindViewById(Resource.Id.fab_camera_auto).Visibility = ViewStates.Gone;//停止トグルボタンがｰロングタップの場合
                }

                //移動用ドラッグリスナーのセット
                overLayView.FindViewById(Resource.Id.img_move).Touch += OverLayView_Touch;
                // The move and resize handles share one handler, which must tell them apart by the
                // view it receives.
                overLayView.FindViewById(Resource.Id.img_resize).Touch += OverLayView_Touch;

                overLayScaling.FindViewById(Resource.Id.btn_move_view).Touch += OverLayScaling_Touch;
                overLayScaling.FindViewById(Resource.Id.btn_move_hide).Touch += OverLayScaling_Touch;

                // resultView is the static drawing surface inside the result panel.
                resultView = overLayResult.FindViewById<ResultView>(Resource.Id.result_view);
                lockLayout = (LinearLayout)overLayLock.FindViewById(Resource.Id.resizeLinearLayout);
                lockLayout.Touch += LockLayout_Touch;

                puyoAreaLayout = (LinearLayout)overLayPuyoArea.FindViewById(Resource.Id.puyoAreaLayout);
                tvSize = overLayPuyoArea.FindViewById<TextView>(Resource.Id.tvSize);
                tvSize.Touch += PuyoArea_tvSize_Touch;
                tvPosition = overLayPuyoArea.FindViewById<TextView>(Resource.Id.tvPosition);
                tvPosition.Touch += PuyoArea_tvPosition_Touch;

                traceNumAreaLayout = (LinearLayout)overLayTraceNumArea.FindViewById(Resource.Id.traceNumAreaLayout);
                // The search runs within traceNumAreaLayout, so reusing the tvPosition id from the
                // puyo-area panel does not clash.
                tvTraceNumPosition = traceNumAreaLayout.FindViewById<TextView>(Resource.Id.tvPosition);
                tvTraceNumPosition.Touch += TraceNumArea_tvTraceNumPosition_Touch;

                changeLayout = (LinearLayout)overLayChange.FindViewById(Resource.Id.changeLinearLayout);
                changeLayout.Touch += ChangeLayout_Touch;

                // The menus are set up before settings load, so the loaded values land on views
                // that already exist.
                SetupSettingDisplay();
                SetupPresetDisplay();
                SetupChangeMenuDisplay();
                SetupManualSaveDisplay();
                
                // Settings and areas load from the "pref" file before ParamSetting, which sizes
                // four panels from ResultView's area rectangles.
                SettingLoad("pref");
                AreaLoad("pref");

                // オーバーレイのサイズ・表示属性を設定します。
                ParamSetting(0);

                // オーバーレイを表示設定
                UpdateWindowManager(0);
            }
            catch (System.Exception ex)
            {
                ToastAnywhere("オーバーレイ初期表示設定に失敗しました。" + ex.Message);

            }
        }

        /// <summary>画面 View の初期表示化（1:第二ViewのみWindowManagerに登録し直し）</summary>
        void ParamSetting(int intMode)
        {
            //ビューの位置
            if (intMode == 0)
            {
                // NotFocusable keeps key input with the game, and NotTouchModal passes touches
                // outside the panel through to it. LayoutNoLimits lets panels be placed partly off
                // screen. For example, a height of 2400 puts the main menu at Y = 150.
                paramMain = new WindowManagerLayoutParams(WindowManagerLayoutParams.WrapContent, WindowManagerLayoutParams.WrapContent, windowManagerTypes, WindowManagerFlags.NotFocusable | WindowManagerFlags.NotTouchModal | WindowManagerFlags.LayoutInScreen | WindowManagerFlags.LayoutNoLimits | WindowManagerFlags.Fullscreen | WindowManagerFlags.LayoutInsetDecor, Android.Graphics.Format.Translucent)
                {
                    Gravity = GravityFlags.CenterHorizontal | GravityFlags.Top,
                    X = 0,
                    Y = intHardwareHeight / 16
                };
                // ビューの位置
                paramResult = new WindowManagerLayoutParams(WindowManagerLayoutParams.WrapContent, WindowManagerLayoutParams.WrapContent, windowManagerTypes, WindowManagerFlags.NotFocusable | WindowManagerFlags.NotTouchable | WindowManagerFlags.NotTouchModal | WindowManagerFlags.LayoutInScreen | WindowManagerFlags.LayoutNoLimits | WindowManagerFlags.Fullscreen | WindowManagerFlags.LayoutInsetDecor, Android.Graphics.Format.Translucent)
                {
                    Gravity = GravityFlags.CenterHorizontal | GravityFlags.Top,
                    X = 0,
                    Y = 0
                };
                // ビューの位置
                paramSetting = new WindowManagerLayoutParams(WindowManagerLayoutParams.WrapContent, WindowManagerLayoutParams.WrapContent, windowManagerTypes, WindowManagerFlags.NotFocusable | WindowManagerFlags.NotTouchModal | WindowManagerFlags.LayoutInScreen | WindowManagerFlags.LayoutNoLimits | WindowManagerFlags.Fullscreen | WindowManagerFlags.LayoutInsetDecor, Android.Graphics.Format.Translucent)
                {
                    Gravity = GravityFlags.CenterHorizontal | GravityFlags.Top,
                    X = 0,
                    Y = (intHardwareHeight / 32) * 5
                };

                // ビューの位置
                paramScaling = new WindowManagerLayoutParams(WindowManagerLayoutParams.WrapContent, WindowManagerLayoutParams.WrapContent, windowManagerTypes, WindowManagerFlags.NotFocusable | WindowManagerFlags.NotTouchModal | WindowManagerFlags.LayoutInScreen | WindowManagerFlags.LayoutNoLimits | WindowManagerFlags.Fullscreen | WindowManagerFlags.LayoutInsetDecor, Android.Graphics.Format.Translucent)
                {
                    Gravity = GravityFlags.Right | GravityFlags.Top,
                    X = 0,
                    Y = (intHardwareHeight / 5)
                };

                // ビューの位置
                paramPreset = new WindowManagerLayoutParams(WindowManagerLayoutParams.WrapContent, WindowManagerLayoutParams.WrapContent, windowManagerTypes, WindowManagerFlags.NotFocusable | WindowManagerFlags.NotTouchModal | WindowManagerFlags.LayoutInScreen | WindowManagerFlags.LayoutNoLimits | WindowManagerFlags.Fullscreen | WindowManagerFlags.LayoutInsetDecor, Android.Graphics.Format.Translucent)
                {
                    Gravity = GravityFlags.CenterHorizontal | GravityFlags.Top,
                    X = 0,
                    Y = intHardwareHeight / 2
                };

                // ビューの位置
                paramManualSave = new WindowManagerLayoutParams(WindowManagerLayoutParams.WrapContent, WindowManagerLayoutParams.WrapContent, windowManagerTypes, WindowManagerFlags.NotFocusable | WindowManagerFlags.NotTouchModal | WindowManagerFlags.LayoutInScreen | WindowManagerFlags.LayoutNoLimits | WindowManagerFlags.Fullscreen | WindowManagerFlags.LayoutInsetDecor, Android.Graphics.Format.Translucent)
                {
                    Gravity = GravityFlags.CenterHorizontal | GravityFlags.Top,
                    X = 0,
                    Y = (intHardwareHeight / 32) * 5
                };
                // ビューの位置
                paramChangeMenu = new WindowManagerLayoutParams(WindowManagerLayoutParams.WrapContent, WindowManagerLayoutParams.WrapContent, windowManagerTypes, WindowManagerFlags.NotFocusable | WindowManagerFlags.NotTouchModal | WindowManagerFlags.LayoutInScreen | WindowManagerFlags.LayoutNoLimits | WindowManagerFlags.Fullscreen | WindowManagerFlags.LayoutInsetDecor, Android.Graphics.Format.Translucent)
                {
                    Gravity = GravityFlags.CenterHorizontal | GravityFlags.Top,
                    X = 0,
                    Y = (intHardwareHeight / 32) * 5
                };
            }

            // ビューの位置
            paramLock = new WindowManagerLayoutParams(WindowManagerLayoutParams.WrapContent, WindowManagerLayoutParams.WrapContent, windowManagerTypes, WindowManagerFlags.NotFocusable | WindowManagerFlags.NotTouchModal | WindowManagerFlags.LayoutInScreen | WindowManagerFlags.LayoutNoLimits | WindowManagerFlags.Fullscreen | WindowManagerFlags.LayoutInsetDecor, Android.Graphics.Format.Translucent)
                {
                    Gravity = GravityFlags.Left | GravityFlags.Top,
                    X = ResultView.rctPuyoArea.Left,
                    Y = ResultView.rctPuyoArea.Top,
                    Height = ResultView.rctPuyoArea.Height(),
                    Width = ResultView.rctPuyoArea.Width()
                };

            // ビューの位置
            paramPuyoArea = new WindowManagerLayoutParams(WindowManagerLayoutParams.WrapContent, WindowManagerLayoutParams.WrapContent, windowManagerTypes, WindowManagerFlags.NotFocusable | WindowManagerFlags.NotTouchModal | WindowManagerFlags.LayoutInScreen | WindowManagerFlags.LayoutNoLimits | WindowManagerFlags.Fullscreen | WindowManagerFlags.LayoutInsetDecor, Android.Graphics.Format.Translucent)
                {
                    Gravity = GravityFlags.Left | GravityFlags.Top,
                    X = ResultView.rctPuyoArea.Left,
                    Y = ResultView.rctPuyoArea.Top,
                    Height = ResultView.rctPuyoArea.Height(),
                    Width = ResultView.rctPuyoArea.Width()
                };

            // ビューの位置
            paramTraceNumArea = new WindowManagerLayoutParams(WindowManagerLayoutParams.WrapContent, WindowManagerLayoutParams.WrapContent, windowManagerTypes, WindowManagerFlags.NotFocusable | WindowManagerFlags.NotTouchModal | WindowManagerFlags.LayoutInScreen | WindowManagerFlags.LayoutNoLimits | WindowManagerFlags.Fullscreen | WindowManagerFlags.LayoutInsetDecor, Android.Graphics.Format.Translucent)
                {
                    Gravity = GravityFlags.Left | GravityFlags.Top,
                    X = ResultView.rctNazorikesiArea.Left,
                    Y = ResultView.rctNazorikesiArea.Top,
                    Height = ResultView.rctNazorikesiArea.Height(),
                    Width = ResultView.rctNazorikesiArea.Width()
                };

            // ビューの位置
            paramChange = new WindowManagerLayoutParams(WindowManagerLayoutParams.WrapContent, WindowManagerLayoutParams.WrapContent, windowManagerTypes, WindowManagerFlags.NotFocusable | WindowManagerFlags.NotTouchModal | WindowManagerFlags.LayoutInScreen | WindowManagerFlags.LayoutNoLimits | WindowManagerFlags.Fullscreen | WindowManagerFlags.LayoutInsetDecor, Android.Graphics.Format.Translucent)
                {
                    Gravity = GravityFlags.Left | GravityFlags.Top,
                    X = ResultView.rctPuyoArea.Left,
                    Y = ResultView.rctPuyoArea.Top,
                    Height = ResultView.rctPuyoArea.Height(),
                    Width = ResultView.rctPuyoArea.Width()
                };

            // Runs after every parameter object exists, including after a mode-1 rebuild.
            PositionLoad();
        }

        /// <summary>オーバーレイビューの表示状態をチェックして、ウィンドウマネージャに適用します。</summary>
        void UpdateWindowManager(int intMode)
        {
            // With mode 0 the panels are added; with any other mode only the four area-bound
            // panels are updated.
            float maximumOpacity;
            // From API 31, touches pass through another app's overlay only when its alpha is at
            // most the system's maximum obscuring opacity. Setting every panel to that value keeps
            // the game playable underneath.
            if ((int)Android.OS.Build.VERSION.SdkInt >= 31) //Android 12 S
            {
                maximumOpacity = ((Android.Hardware.Input.InputManager)GetSystemService(InputService)).MaximumObscuringOpacityForTouch;
            }
            else
            {
                // Below API 31 there is no system query, so 0.8 is used, matching the usual system
                // maximum.
                maximumOpacity = 0.8F;
            }

            paramPuyoArea.Alpha = maximumOpacity;
            paramTraceNumArea.Alpha = maximumOpacity;
            paramChange.Alpha = maximumOpacity;
            paramLock.Alpha = maximumOpacity;
            paramResult.Alpha = maximumOpacity;
            paramSetting.Alpha = maximumOpacity;
            paramPreset.Alpha = maximumOpacity;
            paramMain.Alpha = maximumOpacity;
            paramScaling.Alpha = maximumOpacity;
            paramManualSave.Alpha = maximumOpacity;
            paramChangeMenu.Alpha = maximumOpacity;

            // Windows of the same type stack in the order they are added. The area panels
            // therefore lie lowest, and the main menu, scaling, save and change-menu panels sit on
            // top.
            if (intMode == 0)
            {
                windowManager.AddView(overLayPuyoArea, paramPuyoArea);
                windowManager.AddView(overLayTraceNumArea, paramTraceNumArea);
                windowManager.AddView(overLayChange, paramChange);
                windowManager.AddView(overLayLock, paramLock);
                windowManager.AddView(overLayResult, paramResult);
                windowManager.AddView(overLaySetting, paramSetting);
                windowManager.AddView(overLayPreset, paramPreset);
                windowManager.AddView(overLayView, paramMain);
                windowManager.AddView(overLayScaling, paramScaling);
                windowManager.AddView(overLayManualSave, paramManualSave);
                windowManager.AddView(overLayChangeMenu, paramChangeMenu);
            }
            else
            {
                // オーバーレイするビューを WindowManager に登録設定
                windowManager.UpdateViewLayout(overLayPuyoArea, paramPuyoArea);
                windowManager.UpdateViewLayout(overLayTraceNumArea, paramTraceNumArea);
                windowManager.UpdateViewLayout(overLayChange, paramChange);
                windowManager.UpdateViewLayout(overLayLock, paramLock);
            }
        }
    }
}
