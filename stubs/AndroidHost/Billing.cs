// Stand-in for Google Play Billing (.NET for Android's binding, Android.BillingClient.Api): a store that serves the
// product catalog in billing-catalog.json, completes every task at once, owns no purchase and ends every purchase
// flow unpaid (UserCanceled). Only a test's own call to StandIn.Store may seed a purchase or the next outcome.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;

namespace Android.BillingClient.Api
{
    public enum BillingResponseCode
    {
        ServiceTimeout = -3, FeatureNotSupported = -2, ServiceDisconnected = -1, Ok = 0, UserCanceled = 1,
        ServiceUnavailable = 2, BillingUnavailable = 3, ItemUnavailable = 4, DeveloperError = 5, Error = 6,
        ItemAlreadyOwned = 7, ItemNotOwned = 8, NetworkError = 12
    }

    public enum PurchaseState { UnspecifiedState = 0, Purchased = 1, Pending = 2 }

    public class BillingResult : Java.Lang.Object
    {
        public BillingResult(BillingResponseCode responseCode) { ResponseCode = responseCode; }
        public BillingResponseCode ResponseCode { get; }
    }

    public interface IBillingClientStateListener : Android.Runtime.IJavaObject
    {
        void OnBillingSetupFinished(BillingResult billingResult);
        void OnBillingServiceDisconnected();
    }

    public interface IPurchasesUpdatedListener : Android.Runtime.IJavaObject
    {
        void OnPurchasesUpdated(BillingResult billingResult, IList<Purchase> purchases);
    }

    public class BillingClient : Java.Lang.Object
    {
        public static class ProductType
        {
            public const string Inapp = "inapp";
            public const string Subs = "subs";
        }

        private readonly IPurchasesUpdatedListener listener;
        private BillingClient(IPurchasesUpdatedListener listener) { this.listener = listener; }

        /// <summary>
        /// The context is ignored in this stub; Play's client keeps it to bind to the billing
        /// service.
        /// </summary>
        public static Builder NewBuilder(Android.Content.Context context) => new Builder();

        public sealed class Builder : Java.Lang.Object
        {
            private IPurchasesUpdatedListener listener;
            public Builder SetListener(IPurchasesUpdatedListener purchasesUpdatedListener) { listener = purchasesUpdatedListener; return this; }
            /// <summary>
            /// A no-op in this stub, and Build never checks that it was called; Play's build()
            /// throws IllegalArgumentException when pending purchases were not enabled.
            /// </summary>
            public Builder EnablePendingPurchases() => this;
            /// <summary>
            /// Build accepts a null listener in this stub, unlike Play, whose build() throws
            /// IllegalArgumentException without a purchases-updated listener.
            /// </summary>
            public BillingClient Build() => new BillingClient(listener);
        }

        public bool IsReady { get; private set; }

        /// <summary>Connects on the main looper, as the Play service does, then reports Ok.</summary>
        public void StartConnection(IBillingClientStateListener stateListener) =>
            StandIn.Phone.Post(() => { IsReady = true; stateListener.OnBillingSetupFinished(new BillingResult(BillingResponseCode.Ok)); });

        public void EndConnection() => IsReady = false;

        private BillingResult Answer(bool ok = true) =>
            new BillingResult(!IsReady ? BillingResponseCode.ServiceDisconnected : ok ? BillingResponseCode.Ok : BillingResponseCode.ItemNotOwned);

        public Task<QueryProductDetailsResult> QueryProductDetailsAsync(QueryProductDetailsParams queryParams) =>
            Task.FromResult(new QueryProductDetailsResult(IsReady
                ? StandIn.Store.Catalog().Where(d => queryParams.products.Any(p => p.id == d.ProductId && p.type == d.ProductType)).ToList()
                : new List<ProductDetails>()));

        public Task<QueryPurchasesResult> QueryPurchasesAsync(QueryPurchasesParams queryParams) =>
            Task.FromResult(new QueryPurchasesResult(Answer(), IsReady ? StandIn.Store.Owned(queryParams.productType) : new List<Purchase>()));

        public Task<ConsumeResult> ConsumeAsync(ConsumeParams consumeParams) =>
            Task.FromResult(new ConsumeResult(Answer(IsReady && StandIn.Store.Consume(consumeParams.purchaseToken))));

        public Task<BillingResult> AcknowledgePurchaseAsync(AcknowledgePurchaseParams acknowledgeParams) =>
            Task.FromResult(Answer(IsReady && StandIn.Store.Acknowledge(acknowledgeParams.purchaseToken)));

        /// <summary>Opens Play's purchase screen over the activity (which pauses) for the product in the params; its outcome comes to the listener on the main looper, then the activity resumes.</summary>
        public BillingResult LaunchBillingFlow(Android.App.Activity activity, BillingFlowParams flowParams)
        {
            ProductDetails product = flowParams.productDetailsParamsList[0].productDetails;
            (BillingResponseCode code, IList<Purchase> purchases) = StandIn.Store.Buy(product.ProductId, product.ProductType);
            StandIn.Phone.Record("billing: purchase of " + product.ProductId + ": " + code);
            StandIn.Phone.Post(() =>
            {
                StandIn.Phone.Pause(activity);
                listener.OnPurchasesUpdated(new BillingResult(code), purchases);
                StandIn.Phone.Resume(activity);
            });
            // This stub answers Ok even when the client is not connected or was ended; Play's
            // launchBillingFlow returns ServiceDisconnected in that case.
            return new BillingResult(BillingResponseCode.Ok);
        }
    }

    public class Purchase : Java.Lang.Object
    {
        internal Purchase(string productId, PurchaseState state, int quantity)
        {
            Products = new List<string> { productId };
            PurchaseState = state;
            Quantity = quantity;
        }

        public IList<string> Products { get; }
        public PurchaseState PurchaseState { get; }
        public int Quantity { get; }
        public string PurchaseToken { get; } = Guid.NewGuid().ToString("N");
        public long PurchaseTime { get; } = Java.Lang.JavaSystem.CurrentTimeMillis();
        public bool IsAcknowledged { get; internal set; }
    }

    public class ProductDetails : Java.Lang.Object
    {
        private readonly OneTimePurchaseOfferDetails oneTimeOffer;
        private readonly IList<SubscriptionOfferDetails> subscriptionOffers;

        internal ProductDetails(JsonElement e)
        {
            ProductId = e.GetProperty("productId").GetString();
            ProductType = e.GetProperty("productType").GetString();
            Name = e.GetProperty("name").GetString();
            Description = e.GetProperty("description").GetString();
            if (e.TryGetProperty("oneTimePurchaseOfferDetails", out JsonElement offer)) oneTimeOffer = new OneTimePurchaseOfferDetails(offer);
            if (e.TryGetProperty("subscriptionOfferDetails", out JsonElement offers)) subscriptionOffers = offers.EnumerateArray().Select(o => new SubscriptionOfferDetails(o)).ToList();
        }

        public string ProductId { get; }
        public string ProductType { get; }
        public string Name { get; }
        public string Description { get; }
        public OneTimePurchaseOfferDetails GetOneTimePurchaseOfferDetails() => oneTimeOffer;
        public IList<SubscriptionOfferDetails> GetSubscriptionOfferDetails() => subscriptionOffers;

        public sealed class OneTimePurchaseOfferDetails : Java.Lang.Object
        {
            internal OneTimePurchaseOfferDetails(JsonElement e) { FormattedPrice = e.GetProperty("formattedPrice").GetString(); }
            public string FormattedPrice { get; }
        }

        public sealed class SubscriptionOfferDetails : Java.Lang.Object
        {
            internal SubscriptionOfferDetails(JsonElement e)
            {
                OfferToken = e.GetProperty("offerToken").GetString();
                PricingPhases = new PricingPhases(e.GetProperty("pricingPhases"));
            }
            public string OfferToken { get; }
            public PricingPhases PricingPhases { get; }
        }

        public sealed class PricingPhases : Java.Lang.Object
        {
            internal PricingPhases(JsonElement e) { PricingPhaseList = e.EnumerateArray().Select(p => new PricingPhase(p)).ToList(); }
            public IList<PricingPhase> PricingPhaseList { get; }
        }

        public sealed class PricingPhase : Java.Lang.Object
        {
            internal PricingPhase(JsonElement e) { FormattedPrice = e.GetProperty("formattedPrice").GetString(); }
            public string FormattedPrice { get; }
        }
    }

    public class QueryProductDetailsParams : Java.Lang.Object
    {
        internal IList<Product> products;
        public static Builder NewBuilder() => new Builder();

        public sealed class Builder : Java.Lang.Object
        {
            private readonly QueryProductDetailsParams built = new QueryProductDetailsParams();
            public Builder SetProductList(IList<Product> productList) { built.products = productList; return this; }
            public QueryProductDetailsParams Build() => built;
        }

        public sealed class Product : Java.Lang.Object
        {
            internal string id, type;
            public static Builder NewBuilder() => new Builder();

            public sealed class Builder : Java.Lang.Object
            {
                private readonly Product built = new Product();
                public Builder SetProductId(string productId) { built.id = productId; return this; }
                public Builder SetProductType(string productType) { built.type = productType; return this; }
                public Product Build() => built;
            }
        }
    }

    public class QueryProductDetailsResult : Java.Lang.Object
    {
        internal QueryProductDetailsResult(IList<ProductDetails> productDetails) { ProductDetails = productDetails; }
        public IList<ProductDetails> ProductDetails { get; }
    }

    public class QueryPurchasesParams : Java.Lang.Object
    {
        internal string productType;
        public static Builder NewBuilder() => new Builder();

        public sealed class Builder : Java.Lang.Object
        {
            private readonly QueryPurchasesParams built = new QueryPurchasesParams();
            public Builder SetProductType(string productType) { built.productType = productType; return this; }
            public QueryPurchasesParams Build() => built;
        }
    }

    public class QueryPurchasesResult : Java.Lang.Object
    {
        internal QueryPurchasesResult(BillingResult result, IList<Purchase> purchases) { Result = result; Purchases = purchases; }
        public BillingResult Result { get; }
        public IList<Purchase> Purchases { get; }
    }

    public class ConsumeParams : Java.Lang.Object
    {
        internal string purchaseToken;
        public static Builder NewBuilder() => new Builder();

        public sealed class Builder : Java.Lang.Object
        {
            private readonly ConsumeParams built = new ConsumeParams();
            public Builder SetPurchaseToken(string purchaseToken) { built.purchaseToken = purchaseToken; return this; }
            public ConsumeParams Build() => built;
        }
    }

    public class ConsumeResult : Java.Lang.Object
    {
        internal ConsumeResult(BillingResult billingResult) { BillingResult = billingResult; }
        public BillingResult BillingResult { get; }
    }

    public class AcknowledgePurchaseParams : Java.Lang.Object
    {
        internal string purchaseToken;
        public static Builder NewBuilder() => new Builder();

        public sealed class Builder : Java.Lang.Object
        {
            private readonly AcknowledgePurchaseParams built = new AcknowledgePurchaseParams();
            public Builder SetPurchaseToken(string purchaseToken) { built.purchaseToken = purchaseToken; return this; }
            public AcknowledgePurchaseParams Build() => built;
        }
    }

    public class BillingFlowParams : Java.Lang.Object
    {
        internal IList<ProductDetailsParams> productDetailsParamsList;
        public static Builder NewBuilder() => new Builder();

        public sealed class Builder : Java.Lang.Object
        {
            private readonly BillingFlowParams built = new BillingFlowParams();
            public Builder SetProductDetailsParamsList(IList<ProductDetailsParams> list) { built.productDetailsParamsList = list; return this; }
            public BillingFlowParams Build() => built;
        }

        public sealed class ProductDetailsParams : Java.Lang.Object
        {
            internal ProductDetails productDetails;
            public static Builder NewBuilder() => new Builder();

            public sealed class Builder : Java.Lang.Object
            {
                private readonly ProductDetailsParams built = new ProductDetailsParams();
                public Builder SetProductDetails(ProductDetails productDetails) { built.productDetails = productDetails; return this; }
                /// <summary>
                /// The offer token is dropped, so this stub accepts a subscription product without
                /// one; Play requires an offer token for subscription products.
                /// </summary>
                public Builder SetOfferToken(string offerToken) => this;
                public ProductDetailsParams Build() => built;
            }
        }
    }
}

namespace StandIn
{
    using Android.BillingClient.Api;

    /// <summary>
    /// The stand-in Play store of the phone's account: the catalog (a data file), the purchases owned and the outcome
    /// of the next purchase flow. It owns nothing and answers UserCanceled unless a test seeds it here.
    /// </summary>
    public static class Store
    {
        private static readonly string CatalogFile = Path.Combine(Path.GetDirectoryName(typeof(Store).Assembly.Location), "billing-catalog.json");

        private static readonly List<(string type, Purchase purchase)> owned = new List<(string, Purchase)>();
        private static (BillingResponseCode code, PurchaseState state, int quantity)? next;

        /// <summary>Test only: the account owns this product (type "inapp" or "subs").</summary>
        public static void SeedOwned(string productId, string productType)
        {
            lock (owned) owned.Add((productType, new Purchase(productId, PurchaseState.Purchased, 1)));
        }

        /// <summary>Test only: the next purchase flow ends with this error code (no purchase).</summary>
        public static void SeedNextOutcome(BillingResponseCode code) { lock (owned) next = (code, PurchaseState.UnspecifiedState, 0); }

        /// <summary>Test only: the next purchase flow ends Ok with a purchase in this state (Purchased or Pending).</summary>
        public static void SeedNextOutcome(PurchaseState state, int quantity = 1) { lock (owned) next = (BillingResponseCode.Ok, state, quantity); }

        /// <summary>Test only: forgets what was seeded or bought.</summary>
        public static void Reset() { lock (owned) { owned.Clear(); next = null; } }

        internal static List<ProductDetails> Catalog()
        {
            using JsonDocument doc = JsonDocument.Parse(File.ReadAllText(CatalogFile));
            return doc.RootElement.EnumerateArray().Select(e => new ProductDetails(e)).ToList();
        }

        internal static (BillingResponseCode, IList<Purchase>) Buy(string productId, string productType)
        {
            lock (owned)
            {
                var outcome = next ?? (BillingResponseCode.UserCanceled, PurchaseState.UnspecifiedState, 0);
                next = null;
                if (outcome.code != BillingResponseCode.Ok) return (outcome.code, null);
                var purchase = new Purchase(productId, outcome.state, outcome.quantity);
                owned.Add((productType, purchase));
                return (BillingResponseCode.Ok, new List<Purchase> { purchase });
            }
        }

        internal static IList<Purchase> Owned(string productType)
        {
            lock (owned) return owned.Where(o => o.type == productType).Select(o => o.purchase).ToList();
        }

        internal static bool Consume(string purchaseToken)
        {
            lock (owned) return owned.RemoveAll(o => o.purchase.PurchaseToken == purchaseToken) > 0;
        }

        internal static bool Acknowledge(string purchaseToken)
        {
            lock (owned)
            {
                Purchase purchase = owned.Select(o => o.purchase).FirstOrDefault(p => p.PurchaseToken == purchaseToken);
                if (purchase != null) purchase.IsAcknowledged = true;
                return purchase != null;
            }
        }
    }
}
