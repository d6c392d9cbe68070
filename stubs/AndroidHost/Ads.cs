// Stand-in for Google Mobile Ads (.NET for Android's binding, Android.Gms.Ads): the banner is inert; every rewarded-ad
// load succeeds on the main looper; a shown rewarded ad reports, on the main looper, that it is shown, then a reward
// of amount 1, then its dismissal.
using System.Collections.Generic;
using Android.App;
using Android.Content;

namespace Android.Gms.Ads
{
    /// <summary>
    /// Does nothing here; in the Google Mobile Ads SDK this starts the SDK's initialization.
    /// </summary>
    public static class MobileAds
    {
        public static void Initialize(Context context) { }
        public static RequestConfiguration RequestConfiguration { get; set; }
    }

    public class RequestConfiguration : Java.Lang.Object
    {
        public class Builder : Java.Lang.Object
        {
            /// <summary>
            /// The test device ids are ignored, and Build returns an empty configuration that
            /// changes no ad behaviour.
            /// </summary>
            public Builder SetTestDeviceIds(IList<string> testDeviceIds) => this;
            public RequestConfiguration Build() => new RequestConfiguration();
        }
    }

    public class AdRequest : Java.Lang.Object
    {
        public const int ErrorCodeNoFill = 3;

        public class Builder : Java.Lang.Object
        {
            public AdRequest Build() => new AdRequest();
        }
    }

    public class AdSize : Java.Lang.Object
    {
        /// <summary>
        /// The width is ignored and the size carries no dimensions, whereas the SDK derives a
        /// banner height from the given width.
        /// </summary>
        public static AdSize GetCurrentOrientationAnchoredAdaptiveBannerAdSize(Context context, int width) => new AdSize();
    }

    public class AdView : Android.Views.View
    {
        public AdView(Context context) : base(context) { }
        public string AdUnitId { get; set; }
        public AdSize AdSize { get; set; }
        /// <summary>
        /// Requests nothing, so no banner ever loads and no load or failure callback fires.
        /// </summary>
        public void LoadAd(AdRequest adRequest) { }
        public void Resume() { }
        public void Pause() { }
        public void Destroy() { }
    }

    public class AdError : Java.Lang.Object
    {
        public AdError(int code) { Code = code; }
        public int Code { get; }
    }

    public class LoadAdError : AdError
    {
        public LoadAdError(int code) : base(code) { }
    }

    public abstract class FullScreenContentCallback : Java.Lang.Object
    {
        public virtual void OnAdDismissedFullScreenContent() { }
        public virtual void OnAdFailedToShowFullScreenContent(AdError adError) { }
        public virtual void OnAdImpression() { }
        public virtual void OnAdShowedFullScreenContent() { }
    }

    public interface IOnUserEarnedRewardListener : Android.Runtime.IJavaObject
    {
        void OnUserEarnedReward(Rewarded.IRewardItem rewardItem);
    }
}

namespace Android.Gms.Ads.Initialization
{
    public interface IInitializationStatus : Android.Runtime.IJavaObject { }

    public interface IOnInitializationCompleteListener : Android.Runtime.IJavaObject
    {
        void OnInitializationComplete(IInitializationStatus initializationStatus);
    }
}

namespace Android.Gms.Ads.Rewarded
{
    public interface IRewardItem : Android.Runtime.IJavaObject
    {
        int Amount { get; }
        string Type { get; }
    }

    public abstract class RewardedAdLoadCallback : Java.Lang.Object
    {
        public virtual void OnAdLoaded(RewardedAd rewardedAd) { }
        public virtual void OnAdFailedToLoad(LoadAdError loadAdError) { }
    }

    public class RewardedAd : Java.Lang.Object
    {
        public FullScreenContentCallback FullScreenContentCallback { get; set; }

        public static void Load(Context context, string adUnitId, AdRequest adRequest, RewardedAdLoadCallback loadCallback) =>
            StandIn.Phone.Post(() => loadCallback.OnAdLoaded(new RewardedAd()));

        /// <summary>The ad shows; the reward comes when it has played, and the dismissal when the user closes it.</summary>
        public void Show(Activity activity, IOnUserEarnedRewardListener listener) => StandIn.Phone.Post(() =>
        {
            StandIn.Phone.Record("ad: rewarded ad shown, reward 1");
            FullScreenContentCallback?.OnAdShowedFullScreenContent();
            FullScreenContentCallback?.OnAdImpression();
            StandIn.Phone.Post(() =>
            {
                listener.OnUserEarnedReward(new RewardItem());
                StandIn.Phone.Post(() => FullScreenContentCallback?.OnAdDismissedFullScreenContent());
            });
        });

        private sealed class RewardItem : Java.Lang.Object, IRewardItem
        {
            public int Amount => 1;
            public string Type => "reward";
        }
    }
}

namespace Android.Gms.Ads.Hack
{
    /// <summary>The app's base for its rewarded-ad load callback, with OnAdLoaded typed to RewardedAd.</summary>
    public abstract class RewardedAdLoadCallback : Rewarded.RewardedAdLoadCallback { }
}

namespace Android.Gms.Ads.RewardedAds
{
    public static class RewardedAdsPlaceholder { }
}
