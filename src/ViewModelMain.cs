/*
 * Drives the main screen's ads, subscription check and setup. It loads a banner, loads and shows
 * rewarded ads, and decides from the subscription flag and the stored ViewExpDate whether the
 * banner is visible. It also picks the theme, measures screen and bar sizes, and copies the
 * Tesseract eng and jpn dictionaries out of the assets. Shared state lives in static fields
 * (blSubs, mAdView, mRewardedAd, mBillingSupport and the screen sizes), so the nested callback
 * classes see the same values as the view model. The order of calls matters: MainActivityOnResume
 * refreshes blSubs before deciding on the banner, MainActivityOnPause pauses the banner, and
 * MainActivityOnDestroy releases billing and the banner.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Gms.Ads;
using Android.Gms.Ads.Rewarded;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.Lifecycle;
using AndroidX.Preference;
using Java.IO;
using Java.Util;
using static Android.Gms.Ads.AdView;
using static Android.Manifest;
using static Android.Provider.Settings;
using Application = Android.App.Application;
using Google.Android.Material.AppBar;

namespace PuyottoAnlyzer
{
    /// <summary>
    /// Only mServiceIntent and mAmount belong to an instance; every other field is static and
    /// outlives any single view model.
    /// </summary>
    public class ViewModelMain : ViewModel
    {
        public Intent mServiceIntent;

        //ビリングサポートクラスのインスタンス化
        public static BillingSupport mBillingSupport;
        //課金者かどうか
        public static bool blSubs;

        //AdViewの変数定義
        public static AdView mAdView;
        /// <summary>
        /// Holds the loaded rewarded ad between OnAdLoaded and its showing; null means none is
        /// ready, and RewardedAdViewStart then starts a new load.
        /// </summary>
        public static RewardedAd mRewardedAd;

        /// <summary>
        /// Reset to 0 on every RewardedAdViewStart call.
        /// </summary>
        public int mAmount;//動画広告の加算リワード数

        // 端末の物理座標サイズ
        public static int intHardwareWidth;
        /// <summary>
        /// Set by GetScreenSize in physical pixels, system bars included.
        /// </summary>
        public static int intHardwareHeight;

        // ステータスバーの高さ
        public static int intStatusBarHeight;
        // ナビゲーションバーの（縦画面上の）高さ
        public static int intNavigationBarHeight;

        // バナー広告の読み込み
        public void InitBanner(Context context, FrameLayout AdaptiveBannerView, string AdUnitId, DisplayMetrics outMetrics)
        {
            // Postにすることで、GetAdSize()が呼ばれるタイミングを遅らせる
            AdaptiveBannerView.Post(new System.Action(() =>
            {
                // admobの初期化
                MobileAds.Initialize(context);

                //作成
                mAdView = new AdView(context);

                // バナー広告のID
                mAdView.AdUnitId = AdUnitId;

                // 既に何かのViewが入っている可能性があるので、
                // 一度、クリア
                AdaptiveBannerView.RemoveAllViews();

                // 作成したAdViewを広告を表示するViewに入れる
                AdaptiveBannerView.AddView(mAdView);

                // AdSizeを指定
                // The size is taken from GetAdSize using the outMetrics passed in, not from the
                // container's measured width, and is set before LoadAd.
                mAdView.AdSize = GetAdSize(context, outMetrics);

                // リクエスト作成
                AdRequest.Builder builder = new AdRequest.Builder();

                IList<string> testDeviceIds = new string[] { "TEST_DEVICE_ID_1", "TEST_DEVICE_ID_2" };
                RequestConfiguration configuration = new RequestConfiguration.Builder().SetTestDeviceIds(testDeviceIds).Build();
                // Applied to MobileAds before LoadAd so that this request already uses it; the
                // listed ids mark devices that receive test ads.
                MobileAds.RequestConfiguration = configuration;

                // 広告読み込み
                mAdView.LoadAd(builder.Build());
            }));
        }
        /// <summary>
        /// Converts the screen width from pixels to density-independent pixels, the unit the
        /// anchored adaptive size expects. Example: 1080 px at density 2.75 gives 392.7, which the
        /// int cast turns into 392.
        /// </summary>
        private AdSize GetAdSize(Context context, DisplayMetrics outMetrics)
        {
            float widthPixel = outMetrics.WidthPixels;
            float density = outMetrics.Density;
            int adWidth = (int)(widthPixel / density);

            // インライン・バナー広告のORIENTATIONは使用せず、
            // AnchoredAdaptiveBannerサイズを使用するのが推奨
            return AdSize.GetCurrentOrientationAnchoredAdaptiveBannerAdSize(context, adWidth);
        }

        //期限確認
        public bool CheckExpDate(Context context)
        {
            // Returns true for subscribers or while the shared ViewExpDate is still ahead. It
            // starts false, so a read or parse failure, which only shows a toast, counts as
            // expired. Unlike the per-mode checks, it never looks at the mode keys.
            bool blSwitch = false;

            // 現在日付を取得
            var cal = Calendar.GetInstance(new Locale("ja", "JP", "JP"));
            Java.Text.SimpleDateFormat format = new Java.Text.SimpleDateFormat("yyyy/MM/dd HH:mm:ss");

            // Fallback text used when ViewExpDate has never been saved; it goes through the same
            // parse as a stored value.
            string datetimeExpDate = "0000/00/00 00:00:00";
            try
            {
                //有効期限設定
                var preferences = context.GetSharedPreferences("Rewarded", FileCreationMode.Private);
                datetimeExpDate = preferences.GetString("ViewExpDate", datetimeExpDate);

                preferences.Dispose();

                if (blSubs)
                {//月額課金者は常にtrue
                    blSwitch = true;
                }
                else if (format.Parse(datetimeExpDate).Before(cal.Time))
                {
                    // Before is strict, so an expiry equal to the current instant still counts as
                    // valid.
                    blSwitch = false;
                }
                else
                {
                    blSwitch = true;
                }
            }
            catch (System.Exception e)
            {
                Toast.MakeText(Application.Context, "課金者チェックに失敗しました" + e.Message, ToastLength.Long)?.Show();
            }
            return blSwitch;
        }


        // リワード広告作成
        public void CreateAndLoadRewardedAd(Context context)
        {
            // The load is asynchronous: the result arrives in RewardedAdLoadCallbackClass, which
            // either stores the ad in the static mRewardedAd or clears it. The ad unit id comes
            // from the REWARDEDAD1 string resource.
            try
            {
                AdRequest adRequest = new AdRequest.Builder().Build();
                RewardedAd.Load(context, context.GetString(Resource.String.REWARDEDAD1), adRequest, new RewardedAdLoadCallbackClass(context, this));
            }
            catch (System.Exception e)
            {
                Toast.MakeText(context, "動画広告作成処理に失敗しました" + e.Message, ToastLength.Long)?.Show();
            }
        }
        // RewardedAdLoadCallbackクラス
        public class RewardedAdLoadCallbackClass : Android.Gms.Ads.Hack.RewardedAdLoadCallback
        {
            private Context mContext;
            private ViewModelMain mViewModelMain;
            /// <summary>
            /// Keeps the context and view model so that a loaded ad can be given a
            /// RewardedAdCallbackClass that reloads through the same view model.
            /// </summary>
            public RewardedAdLoadCallbackClass(Context context, ViewModelMain viewModelMain)
            {
                this.mContext = context;
                this.mViewModelMain = viewModelMain;
            }

            /// <summary>
            /// Clears the static ad so that the next RewardedAdViewStart starts a fresh load. The
            /// toast appears only when CheckExpDate is false, meaning the user is neither
            /// subscribed nor within the ViewExpDate period. NoFill, which means the request worked
            /// but no ad was available, gets its own message; every other code gets the generic
            /// one.
            /// </summary>
            public override void OnAdFailedToLoad(LoadAdError loadAdError)
            {
                // 終了処理
                base.OnAdFailedToLoad(loadAdError);

                if (mViewModelMain.CheckExpDate(Application.Context) == false)
                {//課金ユーザーがでなければ(動画をすでに見ていれば実施しない)
                    // エラーログ
                    if (loadAdError.Code == AdRequest.ErrorCodeNoFill)
                    {
                        Toast.MakeText(Application.Context, "広告のリクエストに成功しましたが、表示できる広告の在庫がありません。しばらくたってからお試しください。 errorCode=" + loadAdError.Code, ToastLength.Long)?.Show();
                    }
                    else
                    {
                        // エラーログ
                        Toast.MakeText(Application.Context, "広告のリクエストに失敗しました。 errorCode=" + loadAdError.Code, ToastLength.Long)?.Show();
                    }

                }
                // インスタンス初期化
                ViewModelMain.mRewardedAd = null;
            }

            /// <summary>
            /// Stores the ad and attaches the full-screen callback before anything can show it, so
            /// closing the ad always starts loading the next one.
            /// </summary>
            public override void OnAdLoaded(RewardedAd rewardedAd)
            {
                // 終了処理
                base.OnAdLoaded(rewardedAd);

                // インスタンス変数に代入
                ViewModelMain.mRewardedAd = rewardedAd;
                ViewModelMain.mRewardedAd.FullScreenContentCallback = new RewardedAdCallbackClass(this.mContext, this.mViewModelMain);
            }
        }

        // リワードアド表示処理
        public void RewardedAdViewStart(Activity activity, IOnUserEarnedRewardListener onUserEarnedRewardListener)
        {
            //追加リワードリセット
            mAmount = 0;

            // A ready ad is shown and the caller's listener receives the reward. Otherwise a load
            // is started and a toast is shown; the load runs in the background and this call does
            // not show its result.
            if (mRewardedAd != null)
            {
                mRewardedAd.Show(activity, onUserEarnedRewardListener);
            }
            else
            {
                // リワード広告作成
                CreateAndLoadRewardedAd(activity);

                // トースト
                Toast.MakeText(activity, "まだ広告が読み込めていません。動画をご覧になれない場合は一時的に有効になります。", ToastLength.Long)?.Show();
            }
        }

        // リワード広告終了処理クラス
        public class RewardedAdCallbackClass : FullScreenContentCallback
        {
            private Context mContext;
            private ViewModelMain mViewModelMain;
            public RewardedAdCallbackClass(Context context, ViewModelMain viewModelMain)
            {
                this.mContext = context;
                this.mViewModelMain = viewModelMain;
            }

            /// <summary>
            /// A rewarded ad can be shown only once, so after the user closes it the reference is
            /// dropped and the next ad is requested at once through the stored view model.
            /// </summary>
            public override void OnAdDismissedFullScreenContent()
            {
                // 終了処理
                base.OnAdDismissedFullScreenContent();
                // インスタンス初期化
                ViewModelMain.mRewardedAd = null;
                mViewModelMain.CreateAndLoadRewardedAd(this.mContext);
            }
            /// <summary>
            /// A failed show only clears the reference; no reload starts here, so the next
            /// RewardedAdViewStart call starts one.
            /// </summary>
            public override void OnAdFailedToShowFullScreenContent(AdError adError)
            {
                // 終了処理
                base.OnAdFailedToShowFullScreenContent(adError);
                // インスタンス初期化
                ViewModelMain.mRewardedAd = null;
            }

            /// <summary>
            /// Impression and shown events need no handling beyond the base class.
            /// </summary>
            public override void OnAdImpression()
            {
                // 終了処理
                base.OnAdImpression();
            }

            public override void OnAdShowedFullScreenContent()
            {
                // 終了処理
                base.OnAdShowedFullScreenContent();
            }
        }

        // 見た目処理
        public int GetAppTheme(Activity activity)
        {
            // Maps the saved colour preference to a theme style. A missing value defaults to "2"
            // (grey, MyMainTheme), and any unrecognised value falls back to the same theme. "0"
            // (light) picks MyMainTheme_2 and "1" (dark) picks MyMainTheme_1, so the style
            // suffixes do not follow the preference values.
            switch (PreferenceManager.GetDefaultSharedPreferences(activity).GetString(activity.GetString(Resource.String.pref_key_color), "2"))
            {
                case "0": //ライト
                    return Resource.Style.MyMainTheme_2;

                case "1": //ダーク
                    return Resource.Style.MyMainTheme_1;


                case "2": //グレー
                    return Resource.Style.MyMainTheme;


                case "3": //カップル

                    return Resource.Style.MyMainTheme_3;

                default:
                    return Resource.Style.MyMainTheme;
            }
        }

        // 画面解像度を取得
        private void GetScreenSize(Activity activity)
        {
            // Build.VERSION_CODES.R=APIレベル30以上

            if ((int)Build.VERSION.SdkInt >= 30)
            {//API30以降
                // On API 30 and later, the hardwareGetMethod preference, which defaults to
                // new_method, selects the WindowMetrics path.
                if (PreferenceManager.GetDefaultSharedPreferences(activity).GetString(activity.GetString(Resource.String.pref_key_hardwareGetMethod), "new_method") == "new_method")
                {
                    // Repeats the SDK test in a form the .NET platform analyzer understands,
                    // allowing the API-30 CurrentWindowMetrics call.
                    if (OperatingSystem.IsAndroidVersionAtLeast(30))
                    {
                        // WindowMetricsを用いて画面サイズを取得(ステータスバーおよびナビゲーションバーを含む物理サイズ)
                        WindowMetrics metrics = activity.WindowManager.CurrentWindowMetrics;
                        Rect bounds = metrics.Bounds;
                        // The bounds cover the whole window, system bars included, in pixels, and
                        // follow the current orientation.
                        intHardwareWidth = bounds.Width();
                        intHardwareHeight = bounds.Height();
                    }
                }
                else
                {
                    // getRealMetricsDPIおよびPointを用いて画面サイズを取得(ステータスバーおよびナビゲーションバーを含む物理サイズ)
                    // The legacy display calls are deprecated from API 30 but still work, so the
                    // analyzer warning is suppressed for them.
#pragma warning disable CA1422
                    DisplayMetrics realMetrics = new DisplayMetrics();
                    activity.WindowManager.DefaultDisplay.GetRealMetrics(realMetrics);

                    Point screenSize = new Point();
                    activity.WindowManager.DefaultDisplay.GetRealSize(screenSize);
#pragma warning restore CA1422
                    intHardwareWidth = screenSize.X;
                    intHardwareHeight = screenSize.Y;
                }
            }
            else
            {//API29以下
                // The same analyzer guard, inverted, for the older DefaultDisplay calls used below
                // API 30.
                if (!OperatingSystem.IsAndroidVersionAtLeast(30))//(Android11未満)
                {
                    // getRealMetricsDPIおよびPointを用いて画面サイズを取得(ステータスバーおよびナビゲーションバーを含む物理サイズ)
                    DisplayMetrics realMetrics = new DisplayMetrics();
                    activity.WindowManager.DefaultDisplay.GetRealMetrics(realMetrics);

                    Point screenSize = new Point();
                    // GetRealSize reports the full display including the system bars.
                    activity.WindowManager.DefaultDisplay.GetRealSize(screenSize);
                    intHardwareWidth = screenSize.X;
                    intHardwareHeight = screenSize.Y;
                }
            }
        }

        // アンドロイドシステムバーの高さの取得
        private void GetSystemBarHeight(Activity activity)
        {
            // Bar heights are read only when the cutOutButton preference is "on"; with the default
            // "off", both are set back to 0.
            if (PreferenceManager.GetDefaultSharedPreferences(activity).GetString(activity.GetString(Resource.String.pref_key_cutOutButton), "off") == "on")
            {
                // システムバー(ステータスバー)の高さ
                int resourceId = activity.Resources.GetIdentifier("status_bar_height", "dimen", "android");
                // Found by name among the framework's dimension resources; the value comes back in
                // pixels.
                intStatusBarHeight = activity.Resources.GetDimensionPixelSize(resourceId);

                // システムバー(ナビゲーションバー)の高さ
                resourceId = activity.Resources.GetIdentifier("navigation_bar_height", "dimen", "android");
                intNavigationBarHeight = activity.Resources.GetDimensionPixelSize(resourceId);
            }
            else
            {
                intStatusBarHeight = 0;

                intNavigationBarHeight = 0;
            }
        }

        //有料課金者チェック
        //購入済みの情報があるかどうかを調べて、subsがあったらtrueを返す
        public bool CheckSubsEnabled(Activity activity)
        {
            // ビリングサポートクラスの生成
            if (mBillingSupport == null)
            {
                // Created once and kept in a static field; MainActivityOnDestroy ends its
                // connection and sets it to null, so the next call builds a new one.
                mBillingSupport = new BillingSupport(activity);
            }

            // Product details are queried only while the list is missing or empty.
            if (mBillingSupport.mProductDetails == null || mBillingSupport.mProductDetails.Count < 1)
            {
                mBillingSupport.QueryProductDetails();
            }

            // 購入済みリストを取得
            mBillingSupport.QueryPurchases();

            // SharePreferenceのインスタンス生成
            var preferences = activity.GetSharedPreferences("Purchase", FileCreationMode.Private);

            // 月額プランを契約したかどうかを保持する共有変数
            bool blSubscriptionFlag = preferences.GetBoolean("puyotto_subs", false);

            preferences.Dispose();

            // The result is only the puyotto_subs flag stored in the Purchase preferences, false
            // when absent; nothing from the query calls above is used directly.
            return blSubscriptionFlag;
        }

        //動画広告が未視聴か視聴後の有効期限が現在日時を過ぎている場合adviewを表示する
        private bool GetAdmobViewVisible(Context context)
        {
            // Returns true when the banner should be visible: the user is not subscribed and the
            // shared ViewExpDate has passed. With no saved ViewExpDate the fallback is one day
            // ago, so a fresh install shows the banner. Example: expiry 18:00:00 with now 18:00:05
            // gives true, and now 17:59:59 gives false.
            var dieview = false;
            var cal = Calendar.GetInstance(new Locale("ja", "JP", "JP"));
            cal.Add(CalendarField.Date, -1);
            Java.Text.SimpleDateFormat format = new Java.Text.SimpleDateFormat("yyyy/MM/dd HH:mm:ss");

            string expttiondate = format.Format(cal.Time);
            //有効期限設定
            var preferences = context.GetSharedPreferences("Rewarded", FileCreationMode.Private);
            var datetimeexpdate = preferences.GetString("ViewExpDate", expttiondate);
            Java.Util.Date datetime = new Java.Util.Date();


            if (blSubs)
            {
                dieview = false;
            }
            else if (datetime.CompareTo(format.Parse(datetimeexpdate)) <= 0)
            {
                dieview = false;
            }
            else
            {
                // Only the visible case resumes the banner. mAdView stays null until the action
                // posted by InitBanner has run, hence the null-conditional call.
                dieview = true;

                // 広告を再開
                mAdView?.Resume();
            }
            return dieview;
        }

        /// <summary>
        /// Copies each dictionary only when its file is missing under FilesDir/tesseract/tessdata,
        /// so later launches skip the copy. An existing file is used as it is.
        /// </summary>
        public void CheckTraineddata(Context context)
        {
            if (!new Java.IO.File(context.FilesDir + "/tesseract/tessdata" + "/eng.traineddata").Exists())
            {
                CopyTraineddata(context, "eng");
            }
            if (!new Java.IO.File(context.FilesDir + "/tesseract/tessdata" + "/jpn.traineddata").Exists())
            {
                CopyTraineddata(context, "jpn");
            }
        }

        /// <summary>
        /// Creates the tessdata directory and any missing parents, copies the asset, then checks
        /// for the target file to choose the success or failure toast. Any language other than
        /// "eng" takes the jpn branch.
        /// </summary>
        private void CopyTraineddata(Context context, string strLanguage)
        {
            Toast.MakeText(context, "辞書ファイルをコピーしています。", ToastLength.Long)?.Show();

            string dataPathDir = context.FilesDir + "/tesseract/" + "tessdata/";
            File directory = new File(dataPathDir);

            if (!directory.Exists())
            {
                directory.Mkdirs();
            }

            if (strLanguage == "eng")
            {
                this.CopyTraineddataFiles(context, directory.Path + "/" + "eng.traineddata");

                dataPathDir += "eng.traineddata";
                // The directory variable is reused for the copied file so that Exists tests the
                // result of the copy.
                directory = new File(dataPathDir);

                if (!directory.Exists())
                {
                    Toast.MakeText(context, "辞書ファイルのコピーに失敗しました(eng)。", ToastLength.Long)?.Show();
                }
                else
                {
                    Toast.MakeText(context, "辞書ファイルのコピーが完了しました(eng)。", ToastLength.Long)?.Show();
                }
            }
            else
            {
                this.CopyTraineddataFiles(context, directory.Path + "/" + "jpn.traineddata");

                dataPathDir += "jpn.traineddata";
                directory = new File(dataPathDir);

                if (!directory.Exists())
                {
                    Toast.MakeText(context, "辞書ファイルのコピーに失敗しました(jpn)。", ToastLength.Long)?.Show();
                }
                else
                {
                    Toast.MakeText(context, "辞書ファイルのコピーが完了しました(jpn)。", ToastLength.Long)?.Show();
                }
            }
        }

        private void CopyTraineddataFiles(Context context, string strDataPath)
        {
            System.IO.Stream openstream = null;
            System.IO.FileStream fileStream = null;
            System.IO.BinaryWriter bw = null;
            System.IO.MemoryStream ms = null;

            try
            {
                // The asset is chosen by the language name inside the target path. A path naming
                // neither language leaves openstream null, and the resulting exception ends in the
                // error toast.
                if (strDataPath.Contains("jpn.traineddata"))
                {
                    openstream = context.Assets.Open("tessdata/jpn.traineddata");
                }
                if (strDataPath.Contains("eng.traineddata"))
                {
                    openstream = context.Assets.Open("tessdata/eng.traineddata");
                }

                // The asset is read in 32 KB chunks into memory until Read returns 0, then written
                // out in one piece, so memory use matches the full file size.
                byte[] byt = new byte[32768];
                ms = new System.IO.MemoryStream();

                while (true)
                {
                    int inInt = openstream.Read(byt, 0, byt.Length);

                    if (inInt <= 0)
                    {
                        break;
                    }
                    ms.Write(byt, 0, inInt);
                }

                // The copy is written beside the target and moved into place only once complete, so
                // a failed write leaves no partial dictionary that the existence checks would accept.
                fileStream = new System.IO.FileStream(strDataPath + ".tmp", System.IO.FileMode.Create);
                bw = new System.IO.BinaryWriter(fileStream);
                bw.Write(ms.ToArray());

                bw.Flush();
                bw.Close();
                System.IO.File.Move(strDataPath + ".tmp", strDataPath, true);
                ms.Close();
                openstream.Close();
            }
            catch (System.Exception e)
            {
                Toast.MakeText(context, "CopyTraineddataFilesにてエラーが発生しました" + e.Message, ToastLength.Long)?.Show();
            }
            finally
            {
                // Closes every stream that was opened, including after an exception.
                if (openstream != null)
                {
                    openstream.Close();
                }
                if (fileStream != null)
                {
                    fileStream.Close();
                }
                if (bw != null)
                {
                    bw.Close();
                }
                if (ms != null)
                {
                    ms.Close();
                }
            }
        }

        public bool CheckIsAccessibilitySettingsOn(Context context)
        {
            // Calls IsAccessibilitySettingsOn on a newly constructed MyAccessibilityService
            // object, not on a running service instance.
            return new MyAccessibilityService().IsAccessibilitySettingsOn(context);
        }

        /// <summary>
        /// blSubs must be refreshed first, because GetAdmobViewVisible reads it. The
        /// Ad_LinearLayout container is set to Visible or Gone, not Invisible, so hiding it also
        /// gives up its layout space.
        /// </summary>
        public void MainActivityOnResume(Activity activity)
        {
            //  課金ユーザーか判定する
            blSubs = CheckSubsEnabled(activity);

            // 広告の表示切替
            if (GetAdmobViewVisible(activity.ApplicationContext))
            {
                //広告を表示
                activity.FindViewById<FrameLayout>(Resource.Id.Ad_LinearLayout).Visibility = ViewStates.Visible;
            }
            else
            {
                activity.FindViewById<FrameLayout>(Resource.Id.Ad_LinearLayout).Visibility = ViewStates.Gone;
            }
        }
        /// <summary>
        /// Pauses the banner while the activity is in the background; GetAdmobViewVisible resumes
        /// it only when the banner is to be shown again.
        /// </summary>
        public void MainActivityOnPause()
        {
            // adViewをpause
            if (mAdView != null)
            {
                mAdView.Pause();
            }
        }

        // ライフサイクルメソッド
        public void MainActivityOnDestroy()
        {
            // ビリングサポートクラスの開放
            if (mBillingSupport != null)
            {
                // Ending the connection and clearing the field makes the next CheckSubsEnabled
                // create a fresh BillingSupport.
                mBillingSupport.EndConnection();
                mBillingSupport = null;
            }

            if (mAdView != null)
            {
                mAdView.Destroy();
            }

        }
    }

    /// <summary>
    /// Makes the generated resource constants available under the name Resource, which the code
    /// here uses for Resource.String, Resource.Style and Resource.Id.
    /// </summary>
    public class Resource : _Microsoft.Android.Resource.Designer.ResourceConstant
    {
        public Resource()
        {
        }
    }
}
