/*
 * Callback carrying the ProductDetails whose purchase update returned an OK response code.
 */
namespace PuyottoAnlyzer
{
    using Android.BillingClient.Api;

    public interface PurchasesUpdatedResponseCodeListener
    {
        void PurchasesUpdatedResponseOK(ProductDetails product);
    }
}
