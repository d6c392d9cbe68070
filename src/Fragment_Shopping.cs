/*
 * Shows the purchase screen: a product list built from the shared billing helper's product
 * details, a line about the subscription or the rewarded expiry stored in preferences, and a
 * confirmation dialog for each product. Subscription state is checked once when the view is
 * created and kept in the static ViewModelMain.blSubs, which GetExpDate then reads. The list and
 * expiry text are rebuilt on every resume. The adapter calls DetailButtonClicked, which opens the
 * dialog and stores it in mDialog, and the dialog's buy or cancel callback later dismisses that
 * stored dialog.
 */
using Android;
using Android.BillingClient.Api;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using AndroidX.Lifecycle;
using AndroidX.RecyclerView.Widget;
using Google.Android.Material.Button;
using Google.Android.Material.TextView;
using Java.Lang;
using Java.Text;
using Java.Util;
using static Android.Icu.Text.ListFormatter;
using static Android.Graphics.Bitmap;
using static Android.Graphics.BitmapFactory;
using static Android.Graphics.Color;
using static Android.Media.CamcorderQuality;
using static Android.Views.View;
using static Google.Android.Material.CircularReveal.CircularRevealHelper;

namespace PuyottoAnlyzer
{
    public class Fragment_Shopping : Fragment, ProductRecyclerViewAdapterListener, ProductPurchaceScreenDialogFragmentListener
    {
        private View mShoppingView;
        private ProductPurchaceScreenDialogFragment mDialog;
        public ViewModelMain mViewModelMain;

        public override View? OnCreateView(LayoutInflater inflater, ViewGroup? container, Bundle? savedInstanceState)
        {
            mShoppingView = inflater.Inflate(Resource.Layout.fragment_shopping, container, false);
            mViewModelMain = (ViewModelMain)new ViewModelProvider(this).Get(Class.FromType(typeof(ViewModelMain)));

            try
            {
                // On failure a toast with the exception message is shown and blSubs keeps its
                // earlier value.
                ViewModelMain.blSubs = mViewModelMain.CheckSubsEnabled(Activity);
            }
            catch (System.Exception ex)
            {
                Toast.MakeText(Context, "購入メニューの起動に失敗しました" + ex.Message, ToastLength.Long).Show();
            }

            return mShoppingView;
        }

        public override void OnResume()
        {
            base.OnResume();

            // Rebuilding the view on every resume picks up product details and expiry dates that
            // changed while the fragment was paused.
            ViewInit();
        }

        public void ViewInit()
        {
            RecyclerView rvProducts = mShoppingView.FindViewById<RecyclerView>(Resource.Id.rvProducts);
            rvProducts.HasFixedSize = true;
            RecyclerView.LayoutManager layoutManager = new LinearLayoutManager(Context);
            rvProducts.SetLayoutManager(layoutManager);
            // This fragment is passed as the adapter's listener, which is how taps on a product
            // reach DetailButtonClicked.
            ProductRecyclerViewAdapter adapter = new ProductRecyclerViewAdapter(Context, ViewModelMain.mBillingSupport.mProductDetails, this);
            rvProducts.SetAdapter(adapter);

            MaterialTextView tvExpDate = mShoppingView.FindViewById<MaterialTextView>(Resource.Id.tvExpDate);
            tvExpDate.Text = GetExpDate(Context);

            View btAllSelect = mShoppingView.FindViewById<MaterialButton>(Resource.Id.btAllSelect);

            // The handler asks the billing helper to set all expiry dates using the Date calendar
            // field and 30, then redraws the expiry text.
            btAllSelect.Click += (a, b) =>
            {
                ViewModelMain.mBillingSupport.SetALLExpDate(CalendarField.Date, 30);
                tvExpDate.Text = GetExpDate(Context);
            };
            btAllSelect.Visibility = ViewStates.Gone;   //動作未確認のため飾りにする
        }

        /// <summary>
        /// 有効期限の取得
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        private string GetExpDate(Context context)
        {
            // Picks one of three messages: subscribed, showing the stored SubsExpDate as the start
            // date; expired; or valid until the stored ViewExpDate. Dates are read as yyyy/MM/dd
            // HH:mm:ss strings from the Rewarded preferences. Any failure, such as a stored date
            // that does not parse, shows a toast and returns an empty string.
            string strText = "";

            Java.Util.Calendar calendar = Java.Util.Calendar.GetInstance(new Locale("ja", "JP", "JP"));
            SimpleDateFormat dateFormat = new SimpleDateFormat("yyyy/MM/dd HH:mm:ss");
            string strViewExpDate = "0000/00/00 00:00:00";
            string strSubsExpDate = "0000/00/00 00:00:00";
            try
            {
                var prefs = context.GetSharedPreferences("Rewarded", FileCreationMode.Private);
                strViewExpDate = prefs.GetString("ViewExpDate", strViewExpDate); // 取得
                strSubsExpDate = prefs.GetString("SubsExpDate", strSubsExpDate); // 取得
                prefs.Dispose();
                // Subscription wins: when blSubs is true, the rewarded expiry is never parsed or
                // compared.
                if (ViewModelMain.blSubs)
                {
                    strText = "定期購入中です。\n(開始日:" + strSubsExpDate + ")";
                }
                else if (dateFormat.Parse(strViewExpDate).Before(calendar.Time))
                {
                    strText = "有効期限切れです(" + strViewExpDate + ")";
                }
                else
                {
                    strText = "有効期限は " + strViewExpDate + " です。";
                }
            }
            catch (System.Exception ex)
            {
                Toast.MakeText(context, "有効期限の取得に失敗しました" + ex.Message, ToastLength.Long).Show();
            }

            return strText;
        }

        public void DetailButtonClicked(ProductDetails product)
        {
            // The dialog cannot be cancelled, so it closes only through the buy or cancel
            // callbacks below, which dismiss this stored reference.
            mDialog = new ProductPurchaceScreenDialogFragment(Context, product, this);
            var fm = Activity.SupportFragmentManager;
            mDialog.Cancelable = false;
            mDialog.Show(fm, "ProductPurchaceScree");
        }

        public void ProductBuyButtonClicked(ProductDetails product)
        {
            // The flag is set before ItemPurchase is called.
            ViewModelMain.mBillingSupport.blMode = true;    //ここの処理ではrewardedHandledで広告を表示できないため注意
            ViewModelMain.mBillingSupport.ItemPurchase(product);
            mDialog.Dismiss();
            ViewInit(); //この処理がないとMessagesの中身が更新されない
        }

        public void ProductCancelButtonClicked(ProductDetails product)
        {
            mDialog.Dismiss();
        }
    }
}
