/*
 * Shows one Play Billing product in a dialog and reports the user's buy or cancel choice to a
 * listener. The constructor stores the product and the listener in fields. OnCreateDialog then
 * builds a plain Dialog from the product_screen layout and fills in name, description and price
 * according to the product's type and id. It also wires the two buttons to the listener, passing
 * back the same ProductDetails it was given.
 */
using Android.App;
using Android.BillingClient.Api;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Graphics;
using Android.OS;
using AndroidX.Fragment.App;
using Google.Android.Material.Button;
using Google.Android.Material.TextView;
using static Android.BillingClient.Api.ProductDetails;

namespace PuyottoAnlyzer
{
    public class ProductPurchaceScreenDialogFragment : DialogFragment
    {
        /// <summary>
        /// Context used to build the Dialog, captured at construction rather than taken from the
        /// fragment's host.
        /// </summary>
        private readonly Context mContext;
        public ProductDetails mProductDetails;
        public ProductPurchaceScreenDialogFragmentListener mProductPurchaceScreenDialogFragmentListener;

        public ProductPurchaceScreenDialogFragment(Context context, ProductDetails productDetails, ProductPurchaceScreenDialogFragmentListener productPurchaceScreenDialogFragmentListener)
        {
            mContext = context;
            mProductDetails = productDetails;
            mProductPurchaceScreenDialogFragmentListener = productPurchaceScreenDialogFragmentListener;
        }

        public override Dialog OnCreateDialog(Bundle? savedInstanceState)
        {
            var dialog = new Dialog(mContext);
            // Clearing the window background lets the layout's own background define the dialog's
            // visible shape.
            dialog.Window.SetBackgroundDrawable(new ColorDrawable(Color.Transparent));
            dialog.SetContentView(Resource.Layout.product_screen);

            //初期化
            var tvProductName = dialog.FindViewById<MaterialTextView>(Resource.Id.tvProductName);
            tvProductName.Text = mProductDetails.Name;
            var tvProductDescription = dialog.FindViewById<MaterialTextView>(Resource.Id.tvProductDescription);
            var tvProductPrice = dialog.FindViewById<MaterialTextView>(Resource.Id.tvProductPrice);
            // Description and price are chosen by matching both product type and id. A product
            // that matches none of the three branches keeps whatever text the layout defines for
            // these two fields.
            if (mProductDetails.ProductType == BillingClient.ProductType.Inapp && mProductDetails.ProductId == "puyotto_30days")
            {
                tvProductDescription.Text = GetString(Resource.String.ProductDescription1);
                // One-time products append a per-purchase suffix to the store's localized price,
                // so a FormattedPrice of ¥500 shows as ¥500/1回.
                tvProductPrice.Text = mProductDetails.GetOneTimePurchaseOfferDetails().FormattedPrice + "/1回";
            }
            else if (mProductDetails.ProductType == BillingClient.ProductType.Inapp && mProductDetails.ProductId == "puyotto_gift150")
            {
                tvProductDescription.Text = GetString(Resource.String.ProductDescription2);
                tvProductPrice.Text = mProductDetails.GetOneTimePurchaseOfferDetails().FormattedPrice + "/1口";
            }
            else if (mProductDetails.ProductType == BillingClient.ProductType.Subs && mProductDetails.ProductId == "puyotto_subs")
            {
                tvProductDescription.Text = GetString(Resource.String.ProductDescription3);
                // Only the first offer's first pricing phase is shown, as a monthly price; further
                // offers or phases are not displayed.
                PricingPhase pricingPhase = mProductDetails.GetSubscriptionOfferDetails()[0].PricingPhases.PricingPhaseList[0];
                tvProductPrice.Text = pricingPhase.FormattedPrice + "/月";
            }

            //購入
            var btnBuyProduct = dialog.FindViewById<MaterialButton>(Resource.Id.btnBuyProduct);
            // Neither button dismisses the dialog here; each only forwards the product to the
            // listener.
            btnBuyProduct.Click += (sender, e) =>
            {
                mProductPurchaceScreenDialogFragmentListener.ProductBuyButtonClicked(mProductDetails);
            };

            //キャンセル
            var btnCancelBuyProduct = dialog.FindViewById<MaterialButton>(Resource.Id.btnCancelBuyProduct);
            btnCancelBuyProduct.Click += (sender, e) =>
            {
                mProductPurchaceScreenDialogFragmentListener.ProductCancelButtonClicked(mProductDetails);
            };

            return dialog;
        }
    }
}
