/*
 * Purchase dialog callbacks; each passes back the ProductDetails the user acted on.
 */
namespace PuyottoAnlyzer
{
    using Android.BillingClient.Api;

    public interface ProductPurchaceScreenDialogFragmentListener
    {
        void ProductBuyButtonClicked(ProductDetails product);

        void ProductCancelButtonClicked(ProductDetails product);
    }
}
