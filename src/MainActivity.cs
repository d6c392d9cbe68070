/*
 * Hosts the app's main screen. It restores the theme chosen by ViewModelMain, loads the layout,
 * shows the home page on a fresh start, sets up the banner and starts the first rewarded-ad load.
 * It then swaps pages in one container as the bottom navigation changes. Resume and pause are
 * passed on to the view model, which holds the screen's state.
 */
using Android.App;
using Android.OS;
using Android.Views;
using AndroidX.AppCompat.App;
using Microsoft.Maui.ApplicationModel;
using Google.Android.Material.BottomNavigation;
using Google.Android.Material.Navigation;
using AndroidX.Fragment.App;
using System;
using AndroidX.Lifecycle;
using Android.Gms.Ads;
using Android.Gms.Ads.Initialization;
using Android.Widget;
using Fragment = AndroidX.Fragment.App.Fragment;

namespace PuyottoAnlyzer
{
    [Activity(Label = "@string/app_name", Theme = "@style/AppThemeBlue", MainLauncher = true)]
    public class MainActivity : AppCompatActivity, NavigationBarView.IOnItemSelectedListener, IOnInitializationCompleteListener
    {
        public ViewModelMain mViewModelMain;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Initializes MAUI Essentials for this activity before any of its APIs are used.
            Platform.Init(this, savedInstanceState);

            //ViewModelManage
            mViewModelMain = (ViewModelMain)new ViewModelProvider(this).Get(Java.Lang.Class.FromType(typeof(ViewModelMain)));

            //テーマを設定しなおす
            SetTheme(mViewModelMain.GetAppTheme(this));

            SetContentView(Resource.Layout.activity_main);

            //初期値の設定
            ViewInit(savedInstanceState);

            //フッターメニューの設定
            BottomNavigationView bottomNavigationView = FindViewById<BottomNavigationView>(Resource.Id.bottomNavigationView);
            bottomNavigationView.SetOnItemSelectedListener(this);
        }

        protected override void OnResume()
        {
            base.OnResume();

            mViewModelMain.MainActivityOnResume(this);
        }

        protected override void OnPause()
        {
            base.OnPause();
            mViewModelMain.MainActivityOnPause();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
        }

        /// <summary>
        /// フッターメニューの変化
        /// </summary>
        /// <param name="item"></param>
        public bool OnNavigationItemSelected(IMenuItem item)
        {
            // Each selection creates a new fragment for the container; item4 is shop, item3
            // settings and item2 info. Returning true marks the item as selected.
            switch(item.ItemId)
            {
                case (Resource.Id.item1):
                    Show(new Fragment_Home());
                    break;

                case (Resource.Id.item4):
                    Show(new Fragment_Shopping());
                    break;

                case (Resource.Id.item3):
                    Show(new Fragment_Settings());
                    break;

                case (Resource.Id.item2):
                    Show(new Fragment_Info());
                    break;
            }

            return true;
        }

        /// <summary>
        /// フッターメニューで選択したボタンに応じたFragmentへ遷移する。
        /// </summary>
        /// <param name="fragment">表示するフラグメント</param>
        private void Show(Fragment fragment)
        {
            // Replace removes the current fragment, and no back stack entry is added, so Back does
            // not return to the previous page.
            SupportFragmentManager
               .BeginTransaction()
               .Replace(Resource.Id.main_fragment_container, fragment)
               .Commit();
        }

        /// <summary>
        /// 広告等の非表示の設定
        /// </summary>
        private void ViewInit(Bundle savedInstanceState)
        {
            // The home page is shown on a fresh start; a recreated activity keeps the page that
            // its fragment manager restores, the one the bottom navigation still selects.
            if (savedInstanceState == null)
            {
                Show(new Fragment_Home());
            }

            //バナー類の設定
            InitBanner();

            //初回ロード
            mViewModelMain.CreateAndLoadRewardedAd(this.ApplicationContext);
        }

        private void InitBanner()
        {
            FrameLayout frameBanner = FindViewById<FrameLayout>(Resource.Id.frameBunnerAd);
            string strBannerID = GetString(Resource.String.BUNNER_AD_UNIT_ID);
            // Passes the banner container, the ad unit ID from resources and the display metrics
            // to the view model.
            mViewModelMain.InitBanner(this.ApplicationContext, frameBanner, strBannerID, Resources.DisplayMetrics);
        }

        public void OnInitializationComplete(IInitializationStatus initializationStatus)
        {
        }
    }
}
