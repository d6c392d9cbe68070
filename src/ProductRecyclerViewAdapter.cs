/*
 * Binds a list of Play Billing products into RecyclerView rows, each with a name, a description
 * and a price button that reports a detail request to a listener. For each row, OnBindViewHolder
 * formats the price by product type and id, then asks GetBillingStatus whether an active pass or
 * subscription exists. If one does, every product except the gift ticket has its button disabled.
 * GetBillingStatus reads a stored expiry date from the "Rewarded" preferences and a shared
 * subscription flag on ViewModelMain.
 */
using Android.BillingClient.Api;
using Android.Content;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Java.Text;
using Java.Util;

namespace PuyottoAnlyzer
{
    public class ProductRecyclerViewAdapter : RecyclerView.Adapter
    {
        public Context mContext;
        public IList<ProductDetails> mProductDetails;
        public ProductRecyclerViewAdapterListener mCustomAdapterListener;

        public ProductRecyclerViewAdapter(Context context, IList<ProductDetails> productDetails, ProductRecyclerViewAdapterListener customAdapterListener)
        {
            mContext = context;
            mProductDetails = productDetails;
            mCustomAdapterListener = customAdapterListener;
        }

        /// <summary>
        /// One row per product in the list given at construction.
        /// </summary>
        public override int ItemCount => mProductDetails.Count;

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            // Rows are created only by OnCreateViewHolder, so this cast to ProductViewHolder
            // holds.
            var viewHolder = holder as ProductViewHolder;

            ProductDetails product = mProductDetails[position];
            viewHolder.tvProductName.Text = product.Name;
            viewHolder.tvProductDescription.Text = product.Description;
            if (product.ProductType == BillingClient.ProductType.Inapp && product.ProductId == "puyotto_30days")
            {
                viewHolder.btnProductDetail.Text = product.GetOneTimePurchaseOfferDetails().FormattedPrice + "/1回  詳細";
            }
            else if (product.ProductType == BillingClient.ProductType.Inapp && product.ProductId == "puyotto_gift150")
            {
                viewHolder.btnProductDetail.Text = product.GetOneTimePurchaseOfferDetails().FormattedPrice + "/1口  詳細";
            }
            else if (product.ProductType == BillingClient.ProductType.Subs && product.ProductId == "puyotto_subs")
            {
                var pricingPhase = product.GetSubscriptionOfferDetails()[0].PricingPhases.PricingPhaseList[0];
                viewHolder.btnProductDetail.Text = pricingPhase.FormattedPrice + "/月  詳細";
            }

            // The handler captures this row's product and passes it to the listener's
            // DetailButtonClicked.
            viewHolder.btnProductDetail.Click += (sender, e) =>
            {
                mCustomAdapterListener.DetailButtonClicked(product);
            };

            // Billing status is worked out again for every row bound, including the preferences
            // lookup and date parse.
            var status = GetBillingStatus(mContext);
            switch (status)
            {
                case BillingStatus.KIGEN_FAIL:
                    viewHolder.btnProductDetail.Enabled = true;
                    break;
                // While an active pass or subscription exists, only puyotto_gift150 stays enabled;
                // under SUBS, for example, the puyotto_30days and puyotto_subs buttons are
                // disabled.
                case BillingStatus.KIGEN_SUCCESS:
                case BillingStatus.SUBS:
                    if (product.ProductId != "puyotto_gift150")
                        viewHolder.btnProductDetail.Enabled = false;
                    else
                        viewHolder.btnProductDetail.Enabled = true;
                    break;
            }
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            return new ProductViewHolder(LayoutInflater.From(parent.Context).Inflate(Resource.Layout.product_row, parent, false));
        }


        //課金状態を取得
        public enum BillingStatus
        {
            KIGEN_FAIL = 0,
            KIGEN_SUCCESS = 1,
            SUBS = 2
        }
        /// <summary>
        /// Returns SUBS whenever ViewModelMain.blSubs is set, regardless of the stored date.
        /// Otherwise it compares the saved ViewExpDate with the current time: an expiry before now
        /// gives KIGEN_FAIL, and now or later gives KIGEN_SUCCESS. Any exception shows a toast and
        /// leaves the result at KIGEN_FAIL.
        /// </summary>
        private BillingStatus GetBillingStatus(Context context)
        {
            int retval = (int)BillingStatus.KIGEN_FAIL;

            Calendar calendar = Calendar.GetInstance(new Locale("ja", "JP", "JP"));
            // The stored expiry must be written in exactly this pattern; otherwise Parse throws
            // and the catch below yields KIGEN_FAIL.
            SimpleDateFormat format = new SimpleDateFormat("yyyy/MM/dd HH:mm:ss");
            string startDate = "0000/00/00 00:00:00";
            try
            {
                var prefRewarded = context.GetSharedPreferences("Rewarded", FileCreationMode.Private);
                startDate = prefRewarded.GetString("ViewExpDate", startDate);
                prefRewarded.Dispose();

                if (ViewModelMain.blSubs)
                    retval = (int)BillingStatus.SUBS;
                else if (format.Parse(startDate).Before(calendar.Time) == true)
                    retval = (int)BillingStatus.KIGEN_FAIL;
                else
                    retval = (int)BillingStatus.KIGEN_SUCCESS;
            }
            catch (Exception e)
            {
                Toast.MakeText(Android.App.Application.Context, "課金状態取得に失敗しました" + e.Message, ToastLength.Long).Show();
            }

            return (BillingStatus)retval;
        }
    }
}
