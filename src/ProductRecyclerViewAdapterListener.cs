/*
 * A product list adapter reports a detail-button press with that product's ProductDetails.
 */
namespace PuyottoAnlyzer
{
    using Android.BillingClient.Api;

    public interface ProductRecyclerViewAdapterListener
    {
        void DetailButtonClicked(ProductDetails product);
    }
}
