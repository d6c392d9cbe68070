/*
 * Runs the home screen. It restores each assist-mode chip from the home view model and lets the
 * user switch modes on or off. When a mode being switched on has expired, it stops any running
 * overlay service and offers a rewarded ad; the reward moves that mode's expiry and re-checks its
 * chip. The two start buttons build an Intent for the normal or gacha overlay service, and
 * StartService then walks the permission chain: overlay permission first, then screen capture,
 * each answered by a nested result callback. The capture callback attaches the capture result,
 * starts the service in the foreground, records in a static flag which service runs, launches the
 * game and closes the host activity. Static fields carry state between these steps: mSelectMode
 * ties a pending ad to its mode, and the two flags tell StopService and StopServiceForGacha what
 * to stop.
 */
using Android.App;
using Android.Content;
using Android.Gms.Ads;
using Android.Gms.Ads.Rewarded;
using Android.OS;
using Android.Provider;
using Android.Views;
using Android.Widget;
using AndroidX.Activity.Result;
using AndroidX.Activity.Result.Contract;
using AndroidX.AppCompat.App;
using AndroidX.Fragment.App;
using AndroidX.Lifecycle;
using AndroidX.Preference;
using Google.Android.Material.BottomSheet;
using Google.Android.Material.Button;
using Google.Android.Material.Chip;
using Google.Android.Material.Dialog;
using Java.Net;
using Java.Text;
using Java.Util;
using static AndroidX.Activity.Result.Contract.ActivityResultContracts;

namespace PuyottoAnlyzer
{
    /// <summary>
    /// The host activity must be MainActivity, because both result callbacks cast it to that type.
    /// As an IOnUserEarnedRewardListener, the fragment itself receives the reward from an ad
    /// started in any mode's expiry dialog.
    /// </summary>
    public class Fragment_Home : AndroidX.Fragment.App.Fragment, IOnUserEarnedRewardListener
    {
        /// <summary>
        /// Mode numbers are positional, from NONE as 0 up to ONE_RENSA as 15. They are cast to int
        /// wherever a mode reaches the view models, mSelectMode or the reward switch, so inserting
        /// or reordering members renumbers every later mode.
        /// </summary>
        public enum Mode : int
        {
            /// <summary>
            /// Value 0 is also the default of mSelectMode before any expiry dialog has chosen a
            /// mode, and the reward switch has no case for it.
            /// </summary>
            NONE,
            NAZORI_AUTO,
            NOT_HEART_DEL,
            OJAMA_DEL,
            HEART_NOT_NAZORI,
            PRIZM_NOT_NAZORI,
            CHANCEPUYO_NOT_NAZORI,
            AUTO_ANALYZE,
            NAZORI_SUPPORT,
            NURIKAE_SUPPORT,
            HEART_DEL,
            PRIZM_DEL,
            DOUJI_DEL,
            /// <summary>
            /// Value 13 has no chip. Only GachaModeCheck checks it before the gacha service starts,
            /// so a reward for it updates no chip.
            /// </summary>
            GACHA_SUPPORT,
            CHANCEPUYO_DEL,
            ONE_RENSA,
        }

        /// <summary>
        /// Root view inflated in OnCreateView. Every chip and button lookup goes through it,
        /// including the ones in OnUserEarnedReward, so it must be set before any click or reward
        /// arrives.
        /// </summary>
        private View mHomeView;
        /// <summary>
        /// Obtained with the fragment as ViewModelProvider owner, so this instance belongs to this
        /// fragment. Its mServiceIntent carries the prepared intent from the setup methods to the
        /// screen-capture callback.
        /// </summary>
        public ViewModelMain mViewModelMain;
        public ViewModelHome mViewModelHome;
        public static Android.Media.Projection.MediaProjection mMediaProjection;
        /// <summary>
        /// Assigned in StartService each time screen capture is requested; being static, it
        /// outlives this fragment instance.
        /// </summary>
        public static Android.Media.Projection.MediaProjectionManager mMediaProjectionManager;
        public static int mAmount = 0;
        /// <summary>
        /// Mode number, cast from Mode, of the chip whose expiry dialog last started a rewarded ad.
        /// OnUserEarnedReward reads it to pick which expiry to move and which chip to re-check.
        /// Each ad start overwrites it, so only the latest request is remembered.
        /// </summary>
        public static int mSelectMode = 0;
        /// <summary>
        /// True once the screen-capture callback has started LayerService, false again after
        /// StopService. It is static, so a recreated fragment still knows to stop the service.
        /// </summary>
        public static bool blServiceFlg = false;
        /// <summary>
        /// Plays the same role as blServiceFlg, for LayerServiceForGacha.
        /// </summary>
        public static bool blServiceForGachaFlg = false;
        //オーバーレイ権限取得返却用
        private OverlayPermissionCallback mOverlayPermissionCallback;
        /// <summary>
        /// Launching it opens the overlay permission settings screen and routes that screen's
        /// result to mOverlayPermissionCallback.
        /// </summary>
        private ActivityResultLauncher mOverlayPermissionLauncher;

        //スクリーンショット権限取得返却用
        private MediaProjectionPermissionCallback mMediaProjectionPermissionCallback;
        /// <summary>
        /// Launches the system screen-capture consent screen; the result goes to
        /// mMediaProjectionPermissionCallback, which is what actually starts the service.
        /// </summary>
        private ActivityResultLauncher mMediaProjectionPermissionLauncher;

        /// <summary>
        /// Both launchers are registered here, before the fragment reaches the started state, as
        /// AndroidX requires; registering later, for instance inside a click handler, throws.
        /// this.Activity must already be the MainActivity that the callbacks cast it to.
        /// </summary>
        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            //オーバーレイ権限取得返却用
            mOverlayPermissionCallback =
                new OverlayPermissionCallback(this.Activity, this);
            // The callback object is created first because registration binds it to the launcher
            // permanently.
            mOverlayPermissionLauncher =
                this.RegisterForActivityResult(new StartActivityForResult(), mOverlayPermissionCallback);

            //スクリーンショット権限取得返却用
            mMediaProjectionPermissionCallback =
                new MediaProjectionPermissionCallback(this.Activity, this);
            mMediaProjectionPermissionLauncher =
                this.RegisterForActivityResult(new StartActivityForResult(), mMediaProjectionPermissionCallback);
        }


        /// <summary>
        /// Builds the view, gets both view models, and wires the three buttons and all chips. If
        /// wiring fails, a toast reports it and the view is still returned, possibly with some
        /// listeners missing.
        /// </summary>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // The view is inflated without attaching it to container; the fragment manager
            // attaches the returned view.
            mHomeView = inflater!.Inflate(Resource.Layout.fragment_home, container, false);

            //ViewModelMainの準備
            mViewModelMain = new ViewModelProvider(this).Get(Java.Lang.Class.FromType(typeof(ViewModelMain))) as ViewModelMain;
            mViewModelHome = new ViewModelProvider(this).Get(Java.Lang.Class.FromType(typeof(ViewModelHome))) as ViewModelHome;

            try
            {
                //「アプリ起動」ボタンのクリックリスナーを作る
                mHomeView.FindViewById<MaterialButton>(Resource.Id.buttonStart)!.Click += (a, b) =>
                {
                    //共通設定値の設定保存
                    var sp = PreferenceManager.GetDefaultSharedPreferences(Context);
                    // Shared settings are copied into static fields of other classes on every
                    // start, so a change made on the settings screen takes effect at the next
                    // start. When nothing is stored, the defaults are "hitofude", "pattern1", the
                    // string "false" and speed 3.
                    NazoriAnalyzeAI.strDeleteMethod = sp.GetString(Application.Context.GetString(Resource.String.NAZORIKESHI_NINSHIKI_METHOD), "hitofude");
                    LayerService.m_strNazoriNinshikiMethod = sp.GetString(Application.Context.GetString(Resource.String.NUMMOJI_NINSHIKI_METHOD), "pattern1");
                    LayerService.m_strScreenShotSave = sp.GetString(Application.Context.GetString(Resource.String.SCREENSHOT_SAVE), "false"); ;
                    MyAccessibilityService.m_NazoriSpeed = sp.GetInt(Application.Context.GetString(Resource.String.NAZORI_SPEED), 3);

                    // The stops come before setup because each Stop method overwrites
                    // mViewModelMain.mServiceIntent with a bare intent. Stopping after
                    // SetupService would discard the extras that the capture callback later sends.
                    // Both services are stopped so that only one overlay runs.
                    StopService();
                    StopServiceForGacha();
                    SetupService();
                    // Asynchronous: it only launches a permission screen, and the service itself
                    // starts later in a result callback.
                    StartService();
                };

                //「ガチャ支援モードアプリ起動」ボタンのクリックリスナーを作る
                mHomeView.FindViewById<MaterialButton>(Resource.Id.buttonGachaStart)!.Click += (a, b) =>
                {
                    //モードチェック
                    if (GachaModeCheck())
                    {
                        // Uses the same stop-then-setup order as the normal start button, but with
                        // the gacha intent, and only after GachaModeCheck returned true.
                        StopService();
                        StopServiceForGacha();
                        SetupServiceForGacha();
                        StartService();
                    }
                };

                //「アプリ終了ボタン」のクリックリスナー
                mHomeView.FindViewById<MaterialButton>(Resource.Id.buttonEndApp)!.Click += (a, b) =>
                {
                    // The services are stopped while Context is still usable, before the task is
                    // finished.
                    StopService();
                    StopServiceForGacha();
                    //アプリ終了
                    Activity!.FinishAndRemoveTask();
                    // FinishAndRemoveTask only requests the finish, so the activity and view model
                    // can still be reached here.
                    mViewModelMain.MainActivityOnDestroy();
                };

                // ViewInit has its own try, so its failures show its own toast rather than the
                // startup one.
                ViewInit();
            }
            catch (Exception e)
            {
                Toast.MakeText(Activity, "アプリ起動に失敗しました" + e.Message, ToastLength.Long).Show();
            }
            return mHomeView;
        }

        /// <summary>
        /// サービス起動の準備
        /// </summary>
        private void SetupService()
        {
            // Builds the intent that StartService's capture callback will start. It must run
            // before StartService, because the callback reads mViewModelMain.mServiceIntent as it
            // stands at that moment.
            try
            {
                // Intentの作成
                mViewModelMain.mServiceIntent = new Intent(Context, typeof(LayerService));
                // NewTask is added because the intent may be started from a context other than the
                // activity.
                mViewModelMain.mServiceIntent.AddFlags(ActivityFlags.NewTask);
                // The capture callback compares this "request" value to decide which running flag
                // to set; any value other than "start_service_normal" is treated as the gacha
                // service.
                mViewModelMain.mServiceIntent.PutExtra("request", "start_service_normal");
                // Density is sent as a plain int; the cast drops the DisplayMetrics density enum.
                mViewModelMain.mServiceIntent.PutExtra("DensityDpi", (int)Resources.DisplayMetrics.DensityDpi);
                // Only the normal service receives blSubs; the gacha setup does not put it.
                mViewModelMain.mServiceIntent.PutExtra("blSubs", ViewModelMain.blSubs);

                //スタートの年月日などを取得し、データに送る
                var dataFormat = new SimpleDateFormat("yyyy/MM/dd HH:mm:ss", new Java.Util.Locale("ja", "JP", "JP"));
                // The pattern yyyy/MM/dd HH:mm:ss uses a 24-hour clock, and the result is sent as
                // a string under StartDateTime, not as a Date object.
                var strDate = dataFormat.Format(new Java.Util.Date());
                mViewModelMain.mServiceIntent.PutExtra("StartDateTime", strDate);
            }
            catch (Exception e)
            {
                Toast.MakeText(Activity, "サービス開始準備に失敗しました。" + e.Message, ToastLength.Long).Show();
            }
        }

        /// <summary>
        /// サービス起動の準備
        /// </summary>
        private void SetupServiceForGacha()
        {
            // Mirrors SetupService for LayerServiceForGacha, with request value
            // "start_service_gacha", no blSubs extra and a short error toast.
            try
            {
                // Intentの作成
                mViewModelMain.mServiceIntent = new Intent(Context, typeof(LayerServiceForGacha));
                mViewModelMain.mServiceIntent.AddFlags(ActivityFlags.NewTask);
                mViewModelMain.mServiceIntent.PutExtra("request", "start_service_gacha");
                mViewModelMain.mServiceIntent.PutExtra("DensityDpi", (int)Resources.DisplayMetrics.DensityDpi); //端末の大きさ


                //スタートの年月日などを取得し、データに送る
                var dataFormat = new SimpleDateFormat("yyyy/MM/dd HH:mm:ss", new Java.Util.Locale("ja", "JP", "JP"));
                var strDate = dataFormat.Format(new Java.Util.Date());
                mViewModelMain.mServiceIntent.PutExtra("StartDateTime", strDate);
            }
            catch (Exception e)
            {
                Toast.MakeText(Activity, "サービス開始準備に失敗しました。" + e.Message, ToastLength.Short).Show();
            }
        }


        /// <summary>
        /// サービス起動準備を行い&起動
        /// </summary>
        private void StartService()
        {
            // Each call performs one step of the permission chain. Without overlay permission it
            // opens the settings screen, and OverlayPermissionCallback calls back here on
            // RESULT_OK. On that second pass the overlay check passes and screen capture is
            // requested.
            try
            {
                //使用権限の確認（オーバーレイ権限）
                if (Settings.CanDrawOverlays(Context) == false)
                {
                    // アプリに権限がない場合
                    // 権限管理画面へ遷移させるIntentを投げる
                    Intent intent = new Intent(
                        "android.settings.action.MANAGE_OVERLAY_PERMISSION",
                        Android.Net.Uri.Parse("package:" + Activity!.PackageName)
                    );
                    // Returns at once; nothing after this point waits for the user's answer.
                    mOverlayPermissionLauncher.Launch(intent);//オーバーレイ権限
                }
                else
                {
                    //service開始準備スクリーンショット権限
                    mMediaProjectionManager = (Android.Media.Projection.MediaProjectionManager)Activity!.GetSystemService(Context.MediaProjectionService)!;
                    // A fresh consent request is launched on every start; no earlier capture
                    // result is reused.
                    mMediaProjectionPermissionLauncher.Launch(mMediaProjectionManager.CreateScreenCaptureIntent());
                }
            }
            catch (Exception e)
            {
                // An exception here means no launcher ran, so neither callback will follow.
                Toast.MakeText(Activity, "サービスの開始に失敗しました。" + e.Message, ToastLength.Long).Show();
            }
        }

        /// <summary>
        /// サービス終了準備
        /// </summary>
        private void StopService()
        {
            //サービス起動中だったら
            if (blServiceFlg == true)
            {

                // A bare intent is enough to stop the service, since stopService matches by
                // component. Assigning it to mServiceIntent replaces any prepared intent, which is
                // why callers always stop before setup.
                mViewModelMain.mServiceIntent = new Intent(Context, typeof(LayerService));
                mViewModelMain.mServiceIntent.AddFlags(ActivityFlags.NewTask);
                Context!.StopService(mViewModelMain!.mServiceIntent);
                // Cleared only here and set only in MediaProjectionPermissionCallback.
                blServiceFlg = false;
            }
        }

        /// <summary>
        /// サービス終了準備
        /// </summary>
        private void StopServiceForGacha()
        {
            //サービス起動中だったら
            if (blServiceForGachaFlg == true)
            {
                // Same as StopService, for the gacha service and its own flag.
                mViewModelMain.mServiceIntent = new Intent(Context, typeof(LayerServiceForGacha));
                mViewModelMain.mServiceIntent.AddFlags(ActivityFlags.NewTask);
                Context!.StopService(mViewModelMain!.mServiceIntent);
                blServiceForGachaFlg = false;
            }
        }


        /// <summary>
        /// ぷよクエ起動
        /// </summary>
        private void StartPuyoQuest()
        {
            // GetLaunchIntentForPackage gives no intent when the game is not installed. Only
            // Java.Lang.NullPointerException is caught here; any other exception goes up to the
            // capture callback that called this method.
            try
            {

                //PackageManagerの取得
                var packageManager = Context!.PackageManager;

                // 起動したいアプリのパッケージ名
                var packageName = "com.sega.PuyoQuest";

                //起動intentの取得
                var intent = packageManager!.GetLaunchIntentForPackage(packageName);

                //　起動
                Context.StartActivity(intent);
            }
            catch (Java.Lang.NullPointerException e)
            {
                Toast.MakeText(Activity, "対象のアプリが見つかりませんでした。" + e.Message, ToastLength.Long).Show();
            }
        }

        private void ViewInit()
        {
            // Help buttons are wired first, then each mode chip. Every Init and Check method
            // catches its own errors, so one chip that fails does not stop the rest from being
            // wired.
            try
            {
                CategoryHeartBoxHelpInit();
                CategoryPrizmBallHelpInit();
                CategoryChancePuyoHelpInit();
                CategoryOjamaPuyoHelpInit();
                CategoryAutoSupportHelpInit();
                CategoryOtherSupportHelpInit();

                HeartDelModeCheck(); //ハート消去優先モード
                HeartNotDelModeCheck();//ハート消さずに消去モード
                HeartNotNazoriModeCheck(); //ハートをなぞらないモード
                PrizmDelModeCheck(); //プリズムボール消去優先モード
                PrizmNotNazoriModeCheck();//プリズムボールをなぞらないモード
                ChancePuyoDelModeCheck(); //チャンスぷよ消去優先モード
                ChancePuyoNotDelModeCheck();//チャンスぷよ消さずにモードモード
                OjamaDelModeCheck();//おじゃまぷよ消去優先モード
                // This is the only check that also calls CheckTraineddata on the main view model,
                // once during wiring.
                NazoriAutoModeCheck(); //なぞり消し数自動認識モード
                AutoAnalyzeModeCheck(); //なぞる方向自動解析モード
                NurikaeSupportModeCheck(); //ぬりかえ支援モード
                DoujiDelModeCheck();//同時消し優先モード
                OneRensaModeCheck(); //1連鎖モード
                // Wired last; unlike the others, its restored state also depends on the
                // accessibility service being on.
                NazoriSupportModeCheck(); //なぞり支援モード
            }
            catch (Exception e)
            {
                Toast.MakeText(Context, "画面の初期表示に失敗しました" + e.Message, ToastLength.Long).Show();
            }
        }

        //カテゴリーのヘルプ関連の初期化
        private void CategoryHeartBoxHelpInit()
        {
            // All six help methods share this shape. A click builds and shows a fresh dialog whose
            // title and message come from string resources, and the close button's handler is
            // empty because an alert dialog dismisses itself when any of its buttons is pressed.
            try
            {
                // Context and GetString are evaluated when the button is clicked, not when it is
                // wired, so the fragment must still be attached at click time.
                mHomeView.FindViewById<MaterialButton>(Resource.Id.buttonCategoryHeartBoxHelp)!.Click += (sender, e) =>
                {
                    var builder = new MaterialAlertDialogBuilder(Context);
                    builder.SetTitle(GetString(Resource.String.category_heartbox_help_title));
                    builder.SetMessage(GetString(Resource.String.category_heartbox_help));
                    builder.SetNeutralButton(GetString(Resource.String.close), (s, a) =>
                    {

                    });
                    // A new dialog is built on every click, so repeated taps can stack dialogs.
                    builder.Create().Show();
                };
            }
            catch (Exception e)
            {
                Toast.MakeText(Context, "ハートBOX優先モードのヘルプの初期化に失敗しました" + e.Message, ToastLength.Long).Show();
            }
        }
        /// <summary>
        /// Prism ball help, using the category_prizmball_help strings.
        /// </summary>
        private void CategoryPrizmBallHelpInit()
        {
            try
            {
                mHomeView.FindViewById<MaterialButton>(Resource.Id.buttonCategoryPrisumBallHelp)!.Click += (sender, e) =>
                {
                    var builder = new MaterialAlertDialogBuilder(Context);
                    builder.SetTitle(GetString(Resource.String.category_prizmball_help_title));
                    builder.SetMessage(GetString(Resource.String.category_prizmball_help));
                    builder.SetNeutralButton(GetString(Resource.String.close), (s, a) =>
                    {

                    });
                    builder.Create().Show();
                };
            }
            catch (Exception e)
            {
                Toast.MakeText(Context, "プリズムボール優先モードのヘルプの初期化に失敗しました" + e.Message, ToastLength.Long).Show();
            }
        }

        /// <summary>
        /// Chance puyo help, using the category_chancepuyo_help strings.
        /// </summary>
        private void CategoryChancePuyoHelpInit()
        {
            try
            {
                mHomeView.FindViewById<MaterialButton>(Resource.Id.buttonCategoryChancePuyoHelp)!.Click += (sender, e) =>
                {
                    var builder = new MaterialAlertDialogBuilder(Context);
                    builder.SetTitle(GetString(Resource.String.category_chancepuyo_help_title));
                    builder.SetMessage(GetString(Resource.String.category_chancepuyo_help));
                    builder.SetNeutralButton(GetString(Resource.String.close), (s, a) =>
                    {

                    });
                    builder.Create().Show();
                };
            }
            catch (Exception e)
            {
                Toast.MakeText(Context, "チャンスぷよ優先モードのヘルプの初期化に失敗しました" + e.Message, ToastLength.Long).Show();
            }
        }

        /// <summary>
        /// Ojama puyo help, using the category_ojamapuyo_help strings.
        /// </summary>
        private void CategoryOjamaPuyoHelpInit()
        {
            try
            {
                mHomeView.FindViewById<MaterialButton>(Resource.Id.buttonCategoryOjamaPuyoHelp)!.Click += (sender, e) =>
                {
                    var builder = new MaterialAlertDialogBuilder(Context);
                    builder.SetTitle(GetString(Resource.String.category_ojamapuyo_help_title));
                    builder.SetMessage(GetString(Resource.String.category_ojamapuyo_help));
                    builder.SetNeutralButton(GetString(Resource.String.close), (s, a) =>
                    {

                    });
                    builder.Create().Show();
                };
            }
            catch (Exception e)
            {
                Toast.MakeText(Context, "おじゃまぷよ優先モードのヘルプの初期化に失敗しました" + e.Message, ToastLength.Long).Show();
            }
        }

        /// <summary>
        /// Auto support help, using the category_autosupport_help strings.
        /// </summary>
        private void CategoryAutoSupportHelpInit()
        {
            try
            {
                mHomeView.FindViewById<MaterialButton>(Resource.Id.buttonCategoryAutoSupportHelp)!.Click += (sender, e) =>
                {
                    var builder = new MaterialAlertDialogBuilder(Context);
                    builder.SetTitle(GetString(Resource.String.category_autosupport_help_title));
                    builder.SetMessage(GetString(Resource.String.category_autosupport_help));
                    builder.SetNeutralButton(GetString(Resource.String.close), (s, a) =>
                    {

                    });
                    builder.Create().Show();
                };
            }
            catch (Exception e)
            {
                Toast.MakeText(Context, "自動支援モードのヘルプの初期化に失敗しました" + e.Message, ToastLength.Long).Show();
            }
        }

        /// <summary>
        /// Other support help, using the category_othersupport_help strings.
        /// </summary>
        private void CategoryOtherSupportHelpInit()
        {
            try
            {
                mHomeView.FindViewById<MaterialButton>(Resource.Id.buttonCategoryOtherSupportHelp)!.Click += (sender, e) =>
                {
                    var builder = new MaterialAlertDialogBuilder(Context);
                    builder.SetTitle(GetString(Resource.String.category_othersupport_help_title));
                    builder.SetMessage(GetString(Resource.String.category_othersupport_help));
                    builder.SetNeutralButton(GetString(Resource.String.close), (s, a) =>
                    {

                    });
                    builder.Create().Show();
                };
            }
            catch (Exception e)
            {
                Toast.MakeText(Context, "その他支援モードのヘルプの初期化に失敗しました" + e.Message, ToastLength.Long).Show();
            }
        }


        //ハートぷよ消去優先モード
        private void HeartDelModeCheck()
        {
            // HEART_DEL is 10. Every mode check below follows this shape: restore the chip, then
            // react to clicks.
            int intMode = (int)Mode.HEART_DEL;
            try
            {
                var chipHeartDelMode = mHomeView.FindViewById<Chip>(Resource.Id.chipHeartDelMode);
                // The restored state depends on the mode number and the static
                // ViewModelMain.blSubs. Setting Checked in code does not fire Click, so restoring
                // never triggers an expiry check.
                chipHeartDelMode!.Checked = mViewModelHome.GetModeInitChecked(Context, intMode, ViewModelMain.blSubs);
                chipHeartDelMode.Click += (sender, e) =>
                {
                    // Click fires after the chip has toggled, so Checked is already the new state;
                    // switching a mode off skips the expiry check entirely.
                    if (chipHeartDelMode.Checked)
                    {
                        //モードチェック
                        if (!mViewModelHome.CheckModeExpDate(Context, intMode, ViewModelMain.blSubs))
                        {
                            // An expired mode stops both overlay services straight away, before
                            // the user has chosen anything in the dialog.
                            StopService();
                            StopServiceForGacha();
                            var builder = new MaterialAlertDialogBuilder(Context);
                            builder.SetTitle(GetString(Resource.String.expired));
                            builder.SetMessage(GetString(Resource.String.mode_is_expired));
                            // Positive button: stores this mode in the static mSelectMode and
                            // starts a rewarded ad with this fragment as listener, so
                            // OnUserEarnedReward decides the chip's final state.
                            builder.SetPositiveButton(GetString(Resource.String.admob), (s, a) =>
                            {
                                mSelectMode = intMode;
                                mViewModelMain.RewardedAdViewStart(Activity, this);

                            });
                            // Cancel clears the chip and the in-memory property; setting Checked
                            // in code does not re-run this click handler.
                            builder.SetNegativeButton(GetString(Resource.String.menu_inquiry_submit_cancel), (s, a) =>
                            {
                                chipHeartDelMode.Checked = false;
                                mViewModelHome.SetPropertyFromModeNazoriAnalyzeChecked(intMode, chipHeartDelMode.Checked);
                            });
                            // Not cancelable, so the dialog closes only through one of its two
                            // buttons.
                            builder.SetCancelable(false);
                            builder.Create().Show();
                        }
                    }
                    // Show does not block, so these two calls run as soon as the dialog opens,
                    // before either button is pressed, and record the chip as it is at that
                    // moment.
                    mViewModelHome.SaveModeChecked(Context, intMode, chipHeartDelMode.Checked);
                    mViewModelHome.SetPropertyFromModeNazoriAnalyzeChecked(intMode, chipHeartDelMode.Checked);
                };
            }
            catch (Exception e)
            {
                Toast.MakeText(Context, "ハートぷよ消去優先モードのチェックが失敗しました" + e.Message, ToastLength.Long).Show();
            }
        }

        //ハート消さずに消去モード
        private void HeartNotDelModeCheck()
        {
            // NOT_HEART_DEL is 2; the flow is the same as HeartDelModeCheck.
            int intMode = (int)Mode.NOT_HEART_DEL;
            try
            {
                //なぞり・解析ハート消さずに消去モード のチェック
                var chipHeartNotDelMode = mHomeView!.FindViewById<Chip>(Resource.Id.chipHeartNotDelMode);
                chipHeartNotDelMode!.Checked = mViewModelHome.GetModeInitChecked(Context, intMode, ViewModelMain.blSubs);
                chipHeartNotDelMode.Click += (sender, e) =>
                {
                    if (chipHeartNotDelMode.Checked)
                    {
                        //モードチェック
                        if (!mViewModelHome.CheckModeExpDate(Context, intMode, ViewModelMain.blSubs))
                        {
                            StopService();
                            StopServiceForGacha();
                            var builder = new MaterialAlertDialogBuilder(Context);
                            builder.SetTitle(GetString(Resource.String.expired));
                            builder.SetMessage(GetString(Resource.String.mode_is_expired));
                            builder.SetPositiveButton(GetString(Resource.String.admob), (s, a) =>
                            {
                                mSelectMode = intMode;
                                mViewModelMain.RewardedAdViewStart(Activity, this);
                            });

                            builder.SetNegativeButton(GetString(Resource.String.menu_inquiry_submit_cancel), (s, a) =>
                            {
                                chipHeartNotDelMode.Checked = false;
                                mViewModelHome.SetPropertyFromModeNazoriAnalyzeChecked(intMode, chipHeartNotDelMode.Checked);
                            });
                            builder.SetCancelable(false);
                            builder.Create().Show();

                        }
                    }
                    mViewModelHome.SaveModeChecked(Context, intMode, chipHeartNotDelMode.Checked);
                    mViewModelHome.SetPropertyFromModeNazoriAnalyzeChecked(intMode, chipHeartNotDelMode.Checked);
                };
            }
            catch (Exception e)
            {
                Toast.MakeText(Context, "ハートぷよ消去非優先モードのチェックが失敗しました" + e.Message, ToastLength.Long).Show();
            }
        }


        //ハートをなぞらないモード
        private void HeartNotNazoriModeCheck()
        {
            // HEART_NOT_NAZORI is 4; the flow is the same.
            int intMode = (int)Mode.HEART_NOT_NAZORI;
            try
            {
                //なぞり・解析ハートをなぞらない のチェック
                var chipHeartNotNazoriMode = mHomeView.FindViewById<Chip>(Resource.Id.chipHeartNotNazoriMode);
                chipHeartNotNazoriMode!.Checked = mViewModelHome.GetModeInitChecked(Context, intMode, ViewModelMain.blSubs);
                chipHeartNotNazoriMode.Click += (sender, e) =>
                {
                    if (chipHeartNotNazoriMode.Checked)
                    {
                        //モードチェック
                        if (!mViewModelHome.CheckModeExpDate(Context, intMode, ViewModelMain.blSubs))
                        {
                            StopService();
                            StopServiceForGacha();
                            var builder = new MaterialAlertDialogBuilder(Context);
                            builder.SetTitle(GetString(Resource.String.expired));
                            builder.SetMessage(GetString(Resource.String.mode_is_expired));
                            builder.SetPositiveButton(GetString(Resource.String.admob), (s, a) =>
                            {
                                mSelectMode = intMode;
                                mViewModelMain.RewardedAdViewStart(Activity, this);
                            });
                            builder.SetNegativeButton(GetString(Resource.String.menu_inquiry_submit_cancel), (s, a) =>
                            {
                                chipHeartNotNazoriMode.Checked = false;
                                mViewModelHome.SetPropertyFromModeNazoriAnalyzeChecked(intMode, chipHeartNotNazoriMode.Checked);
                            });
                            builder.SetCancelable(false);
                            builder.Create().Show();
                        }
                    }
                    mViewModelHome.SaveModeChecked(Context, intMode, chipHeartNotNazoriMode.Checked);
                    mViewModelHome.SetPropertyFromModeNazoriAnalyzeChecked(intMode, chipHeartNotNazoriMode.Checked);
                };
            }
            catch (Exception e)
            {
                Toast.MakeText(Context, "ハートぷよなぞらないモードのチェックが失敗しました" + e.Message, ToastLength.Long).Show();
            }
        }

        //プリズムボール消去優先モード
        private void PrizmDelModeCheck()
        {
            // PRIZM_DEL is 11. The restored value passes through blChecked first, which gives the
            // same result as assigning it directly.
            int intMode = (int)Mode.PRIZM_DEL;
            try
            {
                var chipPrizmDelMode = mHomeView.FindViewById<Chip>(Resource.Id.chipPrizmDelMode);
                var blChecked = mViewModelHome.GetModeInitChecked(Context, intMode, ViewModelMain.blSubs);
                chipPrizmDelMode!.Checked = blChecked;
                chipPrizmDelMode.Click += (sender, e) =>
                {
                    if (chipPrizmDelMode.Checked)
                    {
                        //モードチェック
                        if (!mViewModelHome.CheckModeExpDate(Context, intMode, ViewModelMain.blSubs))
                        {
                            StopService();
                            StopServiceForGacha();
                            var builder = new MaterialAlertDialogBuilder(Context);
                            builder.SetTitle(GetString(Resource.String.expired));
                            builder.SetMessage(GetString(Resource.String.mode_is_expired));
                            builder.SetPositiveButton(GetString(Resource.String.admob), (s, a) =>
                            {
                                mSelectMode = intMode;
                                mViewModelMain.RewardedAdViewStart(Activity, this);
                            });
                            builder.SetNegativeButton(GetString(Resource.String.menu_inquiry_submit_cancel), (s, a) =>
                            {
                                chipPrizmDelMode.Checked = false;
                                mViewModelHome.SetPropertyFromModeNazoriAnalyzeChecked(intMode, chipPrizmDelMode.Checked);
                            });
                            builder.SetCancelable(false);
                            builder.Create().Show();
                        }
                    }
                    mViewModelHome.SaveModeChecked(Context, intMode, chipPrizmDelMode.Checked);
                    mViewModelHome.SetPropertyFromModeNazoriAnalyzeChecked(intMode, chipPrizmDelMode.Checked);
                };
            }
            catch (Exception e)
            {
                Toast.MakeText(Context, "プリズムボール消去優先モードのチェックが失敗しました" + e.Message, ToastLength.Long).Show();
            }
        }

        //プリズムボールをなぞらないモード
        private void PrizmNotNazoriModeCheck()
        {
            // PRIZM_NOT_NAZORI is 5; the flow is the same.
            int intMode = (int)Mode.PRIZM_NOT_NAZORI;
            try
            {
                var chipPrizmNotNazoriMode = mHomeView.FindViewById<Chip>(Resource.Id.chipPrizmNotNazoriMode);
                chipPrizmNotNazoriMode!.Checked = mViewModelHome.GetModeInitChecked(Context, intMode, ViewModelMain.blSubs);
                chipPrizmNotNazoriMode.Click += (sender, e) =>
                {
                    if (chipPrizmNotNazoriMode.Checked)
                    {
                        //モードチェック
                        if (!mViewModelHome.CheckModeExpDate(Context, intMode, ViewModelMain.blSubs))
                        {
                            StopService();
                            StopServiceForGacha();
                            var builder = new MaterialAlertDialogBuilder(Context);
                            builder.SetTitle(GetString(Resource.String.expired));
                            builder.SetMessage(GetString(Resource.String.mode_is_expired));
                            builder.SetPositiveButton(GetString(Resource.String.admob), (s, a) =>
                            {
                                mSelectMode = intMode;
                                mViewModelMain.RewardedAdViewStart(Activity, this);
                            });
                            builder.SetNegativeButton(GetString(Resource.String.menu_inquiry_submit_cancel), (s, a) =>
                            {
                                chipPrizmNotNazoriMode.Checked = false;
                                mViewModelHome.SetPropertyFromModeNazoriAnalyzeChecked(intMode, chipPrizmNotNazoriMode.Checked);
                            });
                            builder.SetCancelable(false);
                            builder.Create().Show();
                        }
                    }
                    mViewModelHome.SaveModeChecked(Context, intMode, chipPrizmNotNazoriMode.Checked);
                    mViewModelHome.SetPropertyFromModeNazoriAnalyzeChecked(intMode, chipPrizmNotNazoriMode.Checked);
                };
            }
            catch (Exception e)
            {
                Toast.MakeText(Context, "プリズムボールなぞらないモードのチェックが失敗しました" + e.Message, ToastLength.Long).Show();
            }
        }


        //チャンスぷよ消去優先モード
        private void ChancePuyoDelModeCheck()
        {
            // CHANCEPUYO_DEL is 14; the flow is the same.
            int intMode = (int)Mode.CHANCEPUYO_DEL;
            try
            {
                //なぞり・解析チャンスぷよ消去優先モード のチェック
                var chipChancePuyoDelMode = mHomeView.FindViewById<Chip>(Resource.Id.chipChancePuyoDelMode);
                chipChancePuyoDelMode!.Checked = mViewModelHome.GetModeInitChecked(Context, intMode, ViewModelMain.blSubs);
                chipChancePuyoDelMode.Click += (sender, e) =>
                {
                    if (chipChancePuyoDelMode.Checked)
                    {
                        //モードチェック
                        if (!mViewModelHome.CheckModeExpDate(Context, intMode, ViewModelMain.blSubs))
                        {
                            StopService();
                            StopServiceForGacha();
                            var builder = new MaterialAlertDialogBuilder(Context);
                            builder.SetTitle(GetString(Resource.String.expired));
                            builder.SetMessage(GetString(Resource.String.mode_is_expired));
                            builder.SetPositiveButton(GetString(Resource.String.admob), (s, a) =>
                            {
                                mSelectMode = intMode;
                                mViewModelMain.RewardedAdViewStart(Activity, this);
                            });
                            builder.SetNegativeButton(GetString(Resource.String.menu_inquiry_submit_cancel), (s, a) =>
                            {
                                chipChancePuyoDelMode.Checked = false;
                                mViewModelHome.SetPropertyFromModeNazoriAnalyzeChecked(intMode, chipChancePuyoDelMode.Checked);
                            });
                            builder.SetCancelable(false);
                            builder.Create().Show();
                        }
                    }
                    mViewModelHome.SaveModeChecked(Context, intMode, chipChancePuyoDelMode.Checked);
                    mViewModelHome.SetPropertyFromModeNazoriAnalyzeChecked(intMode, chipChancePuyoDelMode.Checked);
                };
            }
            catch (Exception e)
            {
                Toast.MakeText(Context, "ハートぷよ消去優先モードのチェックが失敗しました" + e.Message, ToastLength.Long).Show();
            }
        }

        //チャンスぷよ消さずにモードモード
        private void ChancePuyoNotDelModeCheck()
        {
            // CHANCEPUYO_NOT_NAZORI is 6, tied to the chipChancePuyoNotNazoriMode chip.
            int intMode = (int)Mode.CHANCEPUYO_NOT_NAZORI;
            try
            {
                var chipChancePuyoNotNazoriMode = mHomeView.FindViewById<Chip>(Resource.Id.chipChancePuyoNotNazoriMode);
                chipChancePuyoNotNazoriMode!.Checked = mViewModelHome.GetModeInitChecked(Context, intMode, ViewModelMain.blSubs);
                chipChancePuyoNotNazoriMode.Click += (sender, e) =>
                {
                    if (chipChancePuyoNotNazoriMode.Checked)
                    {
                        //モードチェック
                        if (!mViewModelHome.CheckModeExpDate(Context, intMode, ViewModelMain.blSubs))
                        {
                            StopService();
                            StopServiceForGacha();
                            var builder = new MaterialAlertDialogBuilder(Context);
                            builder.SetTitle(GetString(Resource.String.expired));
                            builder.SetMessage(GetString(Resource.String.mode_is_expired));
                            builder.SetPositiveButton(GetString(Resource.String.admob), (s, a) =>
                            {
                                mSelectMode = intMode;
                                mViewModelMain.RewardedAdViewStart(Activity, this);

                            });
                            builder.SetNegativeButton(GetString(Resource.String.menu_inquiry_submit_cancel), (s, a) =>
                            {
                                chipChancePuyoNotNazoriMode.Checked = false;
                                mViewModelHome.SetPropertyFromModeNazoriAnalyzeChecked(intMode, chipChancePuyoNotNazoriMode.Checked);
                            });
                            builder.SetCancelable(false);
                            builder.Create().Show();
                        }
                    }
                    mViewModelHome.SaveModeChecked(Context, intMode, chipChancePuyoNotNazoriMode.Checked);
                    mViewModelHome.SetPropertyFromModeNazoriAnalyzeChecked(intMode, chipChancePuyoNotNazoriMode.Checked);
                };
            }
            catch (Exception e)
            {
                Toast.MakeText(Context, "チャンスぷよなぞらないモードのチェックが失敗しました" + e.Message, ToastLength.Long).Show();
            }
        }


        //おじゃまぷよ消去優先モード
        private void OjamaDelModeCheck()
        {
            // OJAMA_DEL is 3; the flow is the same.
            int intMode = (int)Mode.OJAMA_DEL;
            try
            {
                //なぞり・解析おじゃまぷよ消去優先モード のチェック
                var chipOjamaDelMode = mHomeView.FindViewById<Chip>(Resource.Id.chipOjamaDelMode);
                chipOjamaDelMode!.Checked = mViewModelHome.GetModeInitChecked(Context, intMode, ViewModelMain.blSubs);
                chipOjamaDelMode.Click += (sender, e) =>
                {
                    if (chipOjamaDelMode.Checked)
                    {
                        //モードチェック
                        if (!mViewModelHome.CheckModeExpDate(Context, intMode, ViewModelMain.blSubs))
                        {
                            StopService();
                            StopServiceForGacha();
                            var builder = new MaterialAlertDialogBuilder(Context);
                            builder.SetTitle(GetString(Resource.String.expired));
                            builder.SetMessage(GetString(Resource.String.mode_is_expired));
                            builder.SetPositiveButton(GetString(Resource.String.admob), (s, a) =>
                            {
                                mSelectMode = intMode;
                                mViewModelMain.RewardedAdViewStart(Activity, this);

                            });
                            builder.SetNegativeButton(GetString(Resource.String.menu_inquiry_submit_cancel), (s, a) =>
                            {
                                chipOjamaDelMode.Checked = false;
                                mViewModelHome.SetPropertyFromModeNazoriAnalyzeChecked(intMode, chipOjamaDelMode.Checked);
                            });
                            builder.SetCancelable(false);
                            builder.Create().Show();
                        }
                    }
                    mViewModelHome.SaveModeChecked(Context, intMode, chipOjamaDelMode.Checked);
                    mViewModelHome.SetPropertyFromModeNazoriAnalyzeChecked(intMode, chipOjamaDelMode.Checked);
                };
            }
            catch (Exception e)
            {
                Toast.MakeText(Context, "おじゃまぷよ消去優先モードのチェックが失敗しました" + e.Message, ToastLength.Long).Show();
            }
        }

        //なぞり消し数自動認識モード
        private void NazoriAutoModeCheck()
        {
            // NAZORI_AUTO is 1. It uses the same flow, plus a settings reminder on switch-on and
            // one extra call during setup.
            int intMode = (int)Mode.NAZORI_AUTO;
            try
            {
                var chipNazoriNumMojiNinshiki = mHomeView.FindViewById<Chip>(Resource.Id.chipNazoriNumMojiNinshiki);
                chipNazoriNumMojiNinshiki!.Checked = mViewModelHome.GetModeInitChecked(Context, intMode, ViewModelMain.blSubs);
                chipNazoriNumMojiNinshiki.Click += (sender, e) =>
                {
                    if (chipNazoriNumMojiNinshiki.Checked)
                    {
                        //モードチェック
                        if (!mViewModelHome.CheckModeExpDate(Context, intMode, ViewModelMain.blSubs))
                        {
                            StopService();
                            StopServiceForGacha();
                            var builder = new MaterialAlertDialogBuilder(Context);
                            builder.SetTitle(GetString(Resource.String.expired));
                            builder.SetMessage(GetString(Resource.String.mode_is_expired));
                            builder.SetPositiveButton(GetString(Resource.String.admob), (s, a) =>
                            {
                                mSelectMode = intMode;
                                mViewModelMain.RewardedAdViewStart(Activity, this);
                            });
                            builder.SetNegativeButton(GetString(Resource.String.menu_inquiry_submit_cancel), (s, a) =>
                            {
                                chipNazoriNumMojiNinshiki.Checked = false;
                                mViewModelHome.SetPropertyFromModeNazoriAnalyzeChecked(intMode, chipNazoriNumMojiNinshiki.Checked);
                            });
                            builder.SetCancelable(false);
                            builder.Create().Show();
                        }
                        // Shown every time the chip is switched on, whether the mode has expired
                        // or not, alongside any expiry dialog.
                        Toast.MakeText(Context, "設定画面から『" + GetString(Resource.String.nazorikeshi_ninshiki_method) + "』の設定もご確認ください。", ToastLength.Short).Show();
                    }
                    mViewModelHome.SaveModeChecked(Context, intMode, chipNazoriNumMojiNinshiki.Checked);
                    mViewModelHome.SetPropertyFromModeNazoriAnalyzeChecked(intMode, chipNazoriNumMojiNinshiki.Checked);
                };
                // Runs once while the chip is being wired, not on each click, and whatever the
                // chip's state.
                mViewModelMain.CheckTraineddata(Context);
            }
            catch (Exception e)
            {
                Toast.MakeText(Context, "なぞり消し数自動認識モードのチェックが失敗しました" + e.Message, ToastLength.Long).Show();
            }
        }

        //なぞる方向自動解析モード
        private void AutoAnalyzeModeCheck()
        {
            // AUTO_ANALYZE is 7; the flow is the same.
            int intMode = (int)Mode.AUTO_ANALYZE;
            try
            {
                var chipAutoAnalyzeMode = mHomeView.FindViewById<Chip>(Resource.Id.chipAutoAnalyzeMode);
                chipAutoAnalyzeMode!.Checked = mViewModelHome.GetModeInitChecked(Context, intMode, ViewModelMain.blSubs);
                chipAutoAnalyzeMode.Click += (sender, e) =>
                {
                    if (chipAutoAnalyzeMode.Checked)
                    {
                        //モードチェック
                        if (!mViewModelHome.CheckModeExpDate(Context, intMode, ViewModelMain.blSubs))
                        {
                            StopService();
                            StopServiceForGacha();
                            var builder = new MaterialAlertDialogBuilder(Context);
                            builder.SetTitle(GetString(Resource.String.expired));
                            builder.SetMessage(GetString(Resource.String.mode_is_expired));
                            builder.SetPositiveButton(GetString(Resource.String.admob), (s, a) =>
                            {

                                mSelectMode = intMode;
                                mViewModelMain.RewardedAdViewStart(Activity, this);

                            });
                            builder.SetNegativeButton(GetString(Resource.String.menu_inquiry_submit_cancel), (s, a) =>
                            {
                                chipAutoAnalyzeMode.Checked = false;
                                mViewModelHome.SetPropertyFromModeNazoriAnalyzeChecked(intMode, chipAutoAnalyzeMode.Checked);
                            });
                            builder.SetCancelable(false);
                            builder.Create().Show();

                        }
                    }
                    mViewModelHome.SaveModeChecked(Context, intMode, chipAutoAnalyzeMode.Checked);
                    mViewModelHome.SetPropertyFromModeNazoriAnalyzeChecked(intMode, chipAutoAnalyzeMode.Checked);
                };
            }
            catch (Exception e)
            {
                Toast.MakeText(Context, "自動解析モードのチェックが失敗しました" + e.Message, ToastLength.Long).Show();
            }
        }

        //ぬりかえ支援モード
        private void NurikaeSupportModeCheck()
        {
            // NURIKAE_SUPPORT is 9; the flow is the same.
            int intMode = (int)Mode.NURIKAE_SUPPORT;
            try
            {
                //ぬりかえ支援モード のチェック
                var chipNurikaeSupportMode = mHomeView.FindViewById<Chip>(Resource.Id.chipNurikaeSupportMode);
                chipNurikaeSupportMode!.Checked = mViewModelHome.GetModeInitChecked(Context, intMode, ViewModelMain.blSubs);
                chipNurikaeSupportMode.Click += (sender, e) =>
                {
                    if (chipNurikaeSupportMode.Checked)
                    {
                        //モードチェック
                        if (!mViewModelHome.CheckModeExpDate(Context, intMode, ViewModelMain.blSubs))
                        {
                            StopService();
                            StopServiceForGacha();
                            var builder = new MaterialAlertDialogBuilder(Context);
                            builder.SetTitle(GetString(Resource.String.expired));
                            builder.SetMessage(GetString(Resource.String.mode_is_expired));
                            builder.SetPositiveButton(GetString(Resource.String.admob), (s, a) =>
                            {
                                mSelectMode = intMode;
                                mViewModelMain.RewardedAdViewStart(Activity, this);

                            });
                            builder.SetNegativeButton(GetString(Resource.String.menu_inquiry_submit_cancel), (s, a) =>
                            {
                                chipNurikaeSupportMode.Checked = false;
                                mViewModelHome.SetPropertyFromModeNazoriAnalyzeChecked(intMode, chipNurikaeSupportMode.Checked);
                            });
                            builder.SetCancelable(false);
                            builder.Create().Show();

                        }
                    }
                    mViewModelHome.SaveModeChecked(Context, intMode, chipNurikaeSupportMode.Checked);
                    mViewModelHome.SetPropertyFromModeNazoriAnalyzeChecked(intMode, chipNurikaeSupportMode.Checked);
                };
            }
            catch (Exception e)
            {
                Toast.MakeText(Context, "ぬりかえ支援モードのチェックが失敗しました" + e.Message, ToastLength.Long).Show();
            }
        }

        //同時消し優先モード
        private void DoujiDelModeCheck()
        {
            // DOUJI_DEL is 12; the flow is the same.
            int intMode = (int)Mode.DOUJI_DEL;
            try
            {
                var chipDoujiDelMode = mHomeView.FindViewById<Chip>(Resource.Id.chipDoujiDelMode);
                chipDoujiDelMode!.Checked = mViewModelHome.GetModeInitChecked(Context, intMode, ViewModelMain.blSubs);
                chipDoujiDelMode.Click += (sender, e) =>
                {
                    if (chipDoujiDelMode.Checked)
                    {
                        //モードチェック
                        if (!mViewModelHome.CheckModeExpDate(Context, intMode, ViewModelMain.blSubs))
                        {
                            StopService();
                            StopServiceForGacha();
                            var builder = new MaterialAlertDialogBuilder(Context);
                            builder.SetTitle(GetString(Resource.String.expired));
                            builder.SetMessage(GetString(Resource.String.mode_is_expired));
                            builder.SetPositiveButton(GetString(Resource.String.admob), (s, a) =>
                            {
                                mSelectMode = intMode;
                                mViewModelMain.RewardedAdViewStart(Activity, this);

                            });
                            builder.SetNegativeButton(GetString(Resource.String.menu_inquiry_submit_cancel), (s, a) =>
                            {
                                chipDoujiDelMode.Checked = false;
                                mViewModelHome.SetPropertyFromModeNazoriAnalyzeChecked(intMode, chipDoujiDelMode.Checked);
                            });
                            builder.SetCancelable(false);
                            builder.Create().Show();
                        }
                    }
                    mViewModelHome.SaveModeChecked(Context, intMode, chipDoujiDelMode.Checked);
                    mViewModelHome.SetPropertyFromModeNazoriAnalyzeChecked(intMode, chipDoujiDelMode.Checked);
                };
            }
            catch (Exception e)
            {
                Toast.MakeText(Context, "同時消し優先モードのチェックが失敗しました" + e.Message, ToastLength.Long).Show();
            }
        }

        //1連鎖モード
        private void OneRensaModeCheck()
        {
            // ONE_RENSA is 15, tied to the chipOneChainMode chip.
            int intMode = (int)Mode.ONE_RENSA;
            try
            {
                var chipOneChainMode = mHomeView.FindViewById<Chip>(Resource.Id.chipOneChainMode);
                chipOneChainMode!.Checked = mViewModelHome.GetModeInitChecked(Context, intMode, ViewModelMain.blSubs);
                chipOneChainMode.Click += (sender, e) =>
                {
                    if (chipOneChainMode.Checked)
                    {
                        //モードチェック
                        if (!mViewModelHome.CheckModeExpDate(Context, intMode, ViewModelMain.blSubs))
                        {
                            StopService();
                            StopServiceForGacha();
                            var builder = new MaterialAlertDialogBuilder(Context);
                            builder.SetTitle(GetString(Resource.String.expired));
                            builder.SetMessage(GetString(Resource.String.mode_is_expired));
                            builder.SetPositiveButton(GetString(Resource.String.admob), (s, a) =>
                            {
                                mSelectMode = intMode;
                                mViewModelMain.RewardedAdViewStart(Activity, this);

                            });
                            builder.SetNegativeButton(GetString(Resource.String.menu_inquiry_submit_cancel), (s, a) =>
                            {
                                chipOneChainMode.Checked = false;
                                mViewModelHome.SetPropertyFromModeNazoriAnalyzeChecked(intMode, chipOneChainMode.Checked);
                            });
                            builder.SetCancelable(false);
                            builder.Create().Show();
                        }
                    }
                    mViewModelHome.SaveModeChecked(Context, intMode, chipOneChainMode.Checked);
                    mViewModelHome.SetPropertyFromModeNazoriAnalyzeChecked(intMode, chipOneChainMode.Checked);
                };
            }
            catch (Exception e)
            {
                Toast.MakeText(Context, "同時消し優先モードのチェックが失敗しました" + e.Message, ToastLength.Long).Show();
            }
        }

        //なぞり支援モード
        private void NazoriSupportModeCheck()
        {
            // NAZORI_SUPPORT is 8. This mode also needs the accessibility service, which is
            // checked both when the chip is restored and on each click.
            int intMode = (int)Mode.NAZORI_SUPPORT;
            try
            {
                var chipNazoriSupportMode = mHomeView.FindViewById<Chip>(Resource.Id.chipNazoriSupportMode);
                chipNazoriSupportMode!.Checked = mViewModelHome.GetModeInitChecked(Context, intMode, ViewModelMain.blSubs);
                // When accessibility is off, only the displayed chip is cleared; the saved choice
                // is not touched.
                if (mViewModelMain.CheckIsAccessibilitySettingsOn(Context) == false)
                {
                    chipNazoriSupportMode.Checked = false;
                }
                chipNazoriSupportMode.Click += (sender, e) =>
                {
                    if (chipNazoriSupportMode.Checked)
                    {
                        // Accessibility is checked before expiry, so a user with both problems
                        // sees only the accessibility dialog at first.
                        if (mViewModelMain.CheckIsAccessibilitySettingsOn(Context) == false)
                        {
                            // The chip is unchecked before the dialog opens, so neither dialog
                            // button needs to reset it.
                            chipNazoriSupportMode.Checked = false;
                            var builder = new MaterialAlertDialogBuilder(Context);
                            builder.SetTitle(GetString(Resource.String.permit));
                            builder.SetMessage(GetString(Resource.String.please_enble_accessibility_service));
                            builder.SetPositiveButton(GetString(Resource.String.go_to_settings), (s, a) =>
                            {
                                // Opens the system accessibility list. Coming back from it does
                                // not re-check the chip; the user has to tap it again.
                                Intent intent = new Intent(Android.Provider.Settings.ActionAccessibilitySettings);
                                StartActivity(intent);
                            });
                            builder.SetNegativeButton(GetString(Resource.String.menu_inquiry_submit_cancel), (s, a) =>
                            {
                                Toast.MakeText(Context, GetString(Resource.String.cannot_start_app), ToastLength.Short).Show();
                            });
                            builder.SetCancelable(false);
                            builder.Create().Show();
                            // The early return skips SaveModeChecked, so a refused switch-on never
                            // changes the stored value.
                            return;
                        }
                        //モードチェック
                        if (!mViewModelHome.CheckModeExpDate(Context, intMode, ViewModelMain.blSubs))
                        {
                            StopService();
                            StopServiceForGacha();
                            var builder = new MaterialAlertDialogBuilder(Context);
                            builder.SetTitle(GetString(Resource.String.expired));
                            builder.SetMessage(GetString(Resource.String.mode_is_expired));
                            builder.SetPositiveButton(GetString(Resource.String.admob), (s, a) =>
                            {
                                mSelectMode = intMode;
                                mViewModelMain.RewardedAdViewStart(Activity, this);

                            });
                            builder.SetNegativeButton(GetString(Resource.String.menu_inquiry_submit_cancel), (s, a) =>
                            {
                                chipNazoriSupportMode.Checked = false;
                                mViewModelHome.SetPropertyFromModeNazoriAnalyzeChecked(intMode, chipNazoriSupportMode.Checked);
                            });
                            builder.SetCancelable(false);
                            builder.Create().Show();

                        }
                    }
                    mViewModelHome.SaveModeChecked(Context, intMode, chipNazoriSupportMode.Checked);
                    mViewModelHome.SetPropertyFromModeNazoriAnalyzeChecked(intMode, chipNazoriSupportMode.Checked);
                };
            }
            catch (Exception e)
            {
                Toast.MakeText(Context, "なぞり消し支援モードのチェックが失敗しました" + e.Message, ToastLength.Long).Show();
            }
        }
        private Boolean GachaModeCheck()
        {
            // Gate for the gacha start button. It shows the accessibility dialog and returns false
            // when the service is off, and returns false when a check throws. For an expired mode
            // it stops both services, offers the ad and returns false.
            bool blRet = true;
            // GACHA_SUPPORT is 13. No chip exists for it, so only this method checks its expiry.
            int intMode = (int)Mode.GACHA_SUPPORT;
            try
            {

                //ユーザー補助サービスが許可されているかのチェック
                if (mViewModelMain.CheckIsAccessibilitySettingsOn(Context) == false)
                {
                    var builder = new MaterialAlertDialogBuilder(Context);
                    builder.SetTitle(GetString(Resource.String.permit));
                    builder.SetMessage(GetString(Resource.String.please_enble_accessibility_service));
                    builder.SetPositiveButton(GetString(Resource.String.go_to_settings), (s, a) =>
                    {
                        Intent intent = new Intent(Android.Provider.Settings.ActionAccessibilitySettings);
                        StartActivity(intent);
                    });
                    builder.SetNegativeButton(GetString(Resource.String.menu_inquiry_submit_cancel), (s, a) =>
                    {
                        Toast.MakeText(Context, GetString(Resource.String.cannot_start_app), ToastLength.Long).Show();
                    });
                    builder.SetCancelable(false);
                    builder.Create().Show();
                    // A refused accessibility check ends the method here, so the expiry check does
                    // not run.
                    blRet = false;
                    return blRet;
                }

                //モードチェック
                if (!mViewModelHome.CheckModeExpDate(Context, intMode, ViewModelMain.blSubs))
                {
                    StopService();
                    StopServiceForGacha();
                    var builder = new MaterialAlertDialogBuilder(Context);
                    builder.SetTitle(GetString(Resource.String.expired));
                    builder.SetMessage(GetString(Resource.String.mode_is_expired));
                    builder.SetPositiveButton(GetString(Resource.String.admob), (s, a) =>
                    {
                        // After the reward, OnUserEarnedReward moves this mode's expiry but finds
                        // no chip to update for mode 13.
                        mSelectMode = intMode;
                        mViewModelMain.RewardedAdViewStart(Activity, this);
                    });

                    builder.SetNegativeButton(GetString(Resource.String.menu_inquiry_submit_cancel), (s, a) =>
                    {
                    });
                    builder.SetCancelable(false);
                    // Show does not block, so nothing starts now; once the ad has moved the
                    // expiry, the user presses start again.
                    builder.Create().Show();
                    blRet = false;
                }

            }
            catch (Exception e)
            {
                Toast.MakeText(Context, "タッチ支援モードのチェックが失敗しました" + e.Message, ToastLength.Long).Show();
                blRet = false;
            }
            return blRet;
        }

        public void OnUserEarnedReward(IRewardItem p0)
        {
            // Called when the rewarded ad started from an expiry dialog grants its reward. The
            // mode comes from the static mSelectMode, not from the reward item.
            bool blViewNazoriMode = false;

            // A zero amount counts as no reward: the expiry is left alone, and the chip and
            // properties are set to false.
            if (p0.Amount != 0)
            {
                //広告視聴による擬似サブスクモード
                //利用可能日を動かす。
                mViewModelHome.SetExpDate(Context, CalendarField.Date, p0.Amount, mSelectMode);
                // The amount goes to SetExpDate with CalendarField.Date, the calendar's
                // day-of-month field, for mode mSelectMode. For example, amount 1 after a
                // HEART_DEL dialog calls SetExpDate(Context, Date, 1, 10).
                blViewNazoriMode = true;
            }
            else
            {
                // The message tells the user that no reward was received.
                Toast.MakeText(Context, "報酬をゲットできませんでした。", ToastLength.Long).Show();
                blViewNazoriMode = false;
            }


            // Maps the mode number back to its chip. NONE and GACHA_SUPPORT have no case and
            // update no chip, and setting Checked here does not fire the chip's Click handler.
            switch (mSelectMode)
            {
                case (int)Mode.HEART_DEL:
                    mHomeView.FindViewById<Chip>(Resource.Id.chipHeartDelMode)!.Checked = blViewNazoriMode;
                    break;
                case (int)Mode.NOT_HEART_DEL:
                    mHomeView.FindViewById<Chip>(Resource.Id.chipHeartNotDelMode)!.Checked = blViewNazoriMode;
                    break;
                case (int)Mode.HEART_NOT_NAZORI:
                    mHomeView.FindViewById<Chip>(Resource.Id.chipHeartNotNazoriMode)!.Checked = blViewNazoriMode;
                    break;
                case (int)Mode.PRIZM_DEL:
                    mHomeView.FindViewById<Chip>(Resource.Id.chipPrizmDelMode)!.Checked = blViewNazoriMode;
                    break;
                case (int)Mode.PRIZM_NOT_NAZORI:
                    mHomeView.FindViewById<Chip>(Resource.Id.chipPrizmNotNazoriMode)!.Checked = blViewNazoriMode;
                    break;
                case (int)Mode.CHANCEPUYO_DEL:
                    mHomeView.FindViewById<Chip>(Resource.Id.chipChancePuyoDelMode)!.Checked = blViewNazoriMode;
                    break;
                case (int)Mode.CHANCEPUYO_NOT_NAZORI:
                    mHomeView.FindViewById<Chip>(Resource.Id.chipChancePuyoNotNazoriMode)!.Checked = blViewNazoriMode;
                    break;
                case (int)Mode.OJAMA_DEL:
                    mHomeView.FindViewById<Chip>(Resource.Id.chipOjamaDelMode)!.Checked = blViewNazoriMode;
                    break;
                case (int)Mode.NAZORI_AUTO:
                    mHomeView.FindViewById<Chip>(Resource.Id.chipNazoriNumMojiNinshiki)!.Checked = blViewNazoriMode;
                    break;
                case (int)Mode.AUTO_ANALYZE:
                    mHomeView.FindViewById<Chip>(Resource.Id.chipAutoAnalyzeMode)!.Checked = blViewNazoriMode;
                    break;
                case (int)Mode.NURIKAE_SUPPORT:
                    mHomeView.FindViewById<Chip>(Resource.Id.chipNurikaeSupportMode)!.Checked = blViewNazoriMode;
                    break;
                case (int)Mode.DOUJI_DEL:
                    mHomeView.FindViewById<Chip>(Resource.Id.chipDoujiDelMode)!.Checked = blViewNazoriMode;
                    break;
                case (int)Mode.ONE_RENSA:
                    mHomeView.FindViewById<Chip>(Resource.Id.chipOneChainMode)!.Checked = blViewNazoriMode;
                    break;
                case (int)Mode.NAZORI_SUPPORT:
                    mHomeView.FindViewById<Chip>(Resource.Id.chipNazoriSupportMode)!.Checked = blViewNazoriMode;
                    break;
            }

            // Both in-memory mode properties are updated; the LayerService one is set only here.
            // SaveModeChecked is not called, so stored state is whatever the click handler last
            // saved.
            mViewModelHome.SetPropertyFromModeLayerServiceChecked(mSelectMode, blViewNazoriMode);
            mViewModelHome.SetPropertyFromModeNazoriAnalyzeChecked(mSelectMode, blViewNazoriMode);


        }





        // パーミッションの結果を受け取る
        private class OverlayPermissionCallback : Java.Lang.Object, IActivityResultCallback
        {
            /// <summary>
            /// Cast from the host activity in the constructor, so constructing with any other
            /// activity type throws InvalidCastException.
            /// </summary>
            private MainActivity mMainActivity;
            private Fragment_Home mFagmentHome;

            public OverlayPermissionCallback(Activity activity, Fragment_Home fragment_Home)
            {
                // The fragment reference is kept so the result can re-enter StartService.
                mMainActivity = (MainActivity)activity;
                mFagmentHome = fragment_Home;
            }

            public void OnActivityResult(Java.Lang.Object? result)
            {
                // -1 is the Android RESULT_OK code. On success StartService runs again; it now
                // passes the overlay check and requests screen capture.
                if (((ActivityResult)result!).ResultCode == -1)
                {
                    mFagmentHome.StartService();
                }
                else Toast.MakeText(mMainActivity.ApplicationContext, "アプリ実行に許可が必要です。許可してください。", ToastLength.Long)!.Show();
            }
        }

        /// <summary>
        /// Final step of the start chain: it receives the screen-capture consent and starts the
        /// prepared service.
        /// </summary>
        private class MediaProjectionPermissionCallback : Java.Lang.Object, IActivityResultCallback
        {
            private MainActivity mMainActivity;
            private Fragment_Home mFagmentHome;

            public MediaProjectionPermissionCallback(Activity activity, Fragment_Home fragment_Home)
            {
                mMainActivity = (MainActivity)activity;
                mFagmentHome = fragment_Home;
            }

            public void OnActivityResult(Java.Lang.Object? result)
            {
                // Uses the same -1 RESULT_OK test as the overlay callback; any other result only
                // shows a toast and starts nothing.
                if (((ActivityResult)result!).ResultCode == -1)
                {
                    // 結果が成功だったら欲しい情報が data に入ってる
                    mFagmentHome.mViewModelMain.mServiceIntent.PutExtra("data", ((ActivityResult)result).Data!);

                    // Data, the consent intent, has just been attached as the "data" extra.
                    // StartForegroundService then sends the intent prepared by SetupService or
                    // SetupServiceForGacha.
                    mMainActivity.StartForegroundService(mFagmentHome.mViewModelMain.mServiceIntent);

                    // The request extra picks the flag: only "start_service_normal" sets
                    // blServiceFlg, and any other value sets blServiceForGachaFlg.
                    if (mFagmentHome.mViewModelMain.mServiceIntent.GetStringExtra("request") == "start_service_normal")
                    {
                        blServiceFlg = true;
                    }
                    else
                    {
                        blServiceForGachaFlg = true;
                    }
                    // The game is launched before the host activity finishes. An exception other
                    // than the NullPointerException caught inside StartPuyoQuest would leave the
                    // activity open.
                    mFagmentHome.StartPuyoQuest();
                    // Finishing MainActivity also ends this fragment, while the started foreground
                    // service is not tied to the activity.
                    mMainActivity.Finish();
                }
                else Toast.MakeText(mFagmentHome.Activity!.ApplicationContext, "アプリ実行に許可が必要です。許可してください。", ToastLength.Long)!.Show();
            }
        }


    }
}
