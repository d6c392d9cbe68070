/*
 * Tests drive the shop page through typed phone commands, then check the screen text, the
 * shared-preference files and the static billing flags. Fresh resets the store and clears the
 * static billing helper and subscription flag, both when a test starts and after the phone is
 * reset. A test that needs a purchase seeds the store with SeedNextOutcome just before the buy
 * tap, or with SeedOwned before launch. Without a seed, the buy flow ends canceled.
 */
using System.Globalization;
using Android.BillingClient.Api;
using Android.Content;
using StandIn;
using Xunit;

namespace PuyottoAnlyzer.Tests
{
    /// <summary>The shop page and Play Billing on the unpaid stand-in store, as the phone runs them.</summary>
    public class ShopTests : PhoneTest
    {
        public ShopTests() => Fresh();

        /// <summary>
        /// Fresh runs after base.Dispose so that the next test, whatever its class, starts without
        /// the billing statics this one left.
        /// </summary>
        public override void Dispose() { base.Dispose(); Fresh(); }

        // A new phone starts a new process: no billing helper, no subscription, an empty store.
        private static void Fresh()
        {
            Store.Reset();
            ViewModelMain.mBillingSupport = null;
            ViewModelMain.blSubs = false;
        }

        private static ISharedPreferences Prefs(string name) => Android.App.Application.Context.GetSharedPreferences(name, FileCreationMode.Private);

        /// <summary>
        /// Maps each preference file path to its full text, so comparing two snapshots catches any
        /// file that was written, added or removed.
        /// </summary>
        private Dictionary<string, string> PrefFiles() =>
            Directory.GetFiles(Path.Combine(DataDir, "shared_prefs")).ToDictionary(f => f, File.ReadAllText);

        [Fact]
        public void ShopListsTheThreeProductsWithTheirPrices()
        {
            Launch();
            Do("nav item4");
            var s = Screen();
            Assert.Contains("\"有効期限切れです(0000/00/00 00:00:00)\"", s);
            // Each label is matched with its trailing newline, so a label followed by " disabled"
            // does not count. pass > 0 also rules out -1 (not found), and the chain requires the
            // pass before the subscription before the gift.
            int pass = s.IndexOf("\"¥250/1回  詳細\"\n"), subs = s.IndexOf("\"¥300/月  詳細\"\n"), gift = s.IndexOf("\"¥150/1口  詳細\"\n");
            Assert.True(pass > 0 && pass < subs && subs < gift, s);
        }

        [Fact]
        public void BuyOnTheUnpaidStoreEndsCanceledWithNothingStored()
        {
            Launch();
            Do("nav item4");
            // Snapshot taken before the taps, so the equality below proves the canceled flow wrote
            // no preference.
            var before = PrefFiles();
            Do("tap btnProductDetail", "tap btnBuyProduct");
            var s = Screen();
            Assert.Contains("title: 購入キャンセル", s);
            Assert.DoesNotContain("btnBuyProduct", s);
            Assert.Equal(before, PrefFiles());
            Assert.False(ViewModelMain.blSubs);
        }

        [Fact]
        public void SeededThirtyDayPurchaseUnlocksTheModesAndHidesTheBanner()
        {
            Launch();
            Do("nav item4", "tap btnProductDetail");
            // Seeded after the detail tap, ahead of the buy tap that consumes it.
            Store.SeedNextOutcome(PurchaseState.Purchased);
            Do("tap btnBuyProduct");
            var s = Screen();
            Assert.Contains("title: 購入成功", s);
            Assert.Contains("#Ad_LinearLayout gone", s);
            var exp = DateTime.ParseExact(Prefs("Rewarded").GetString("ViewExpDate", null), "yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture);
            // The stored expiry must fall between 60 s before and 1 s after now plus 30 days. For
            // example, an expiry written 5 s before this line gives about -5.
            Assert.InRange((exp - DateTime.Now.AddDays(30)).TotalSeconds, -60, 1);
            Assert.Contains("\"¥250/1回  詳細\" disabled", s);
            // The result dialog is closed first. Checking the heart mode chip must then succeed
            // with no dialog shown, which is the unlocked behaviour.
            Do("dialog negative", "nav item1", "tap chipHeartDelMode");
            s = Screen();
            Assert.Contains("#chipHeartDelMode \"ハート消去優先\" checked", s);
            Assert.DoesNotContain("dialog", s);
        }

        [Fact]
        public void SeededOwnedSubscriptionSetsBlSubsAndDisablesThePassButtons()
        {
            // Seeded before launch, so the subscription already exists in the store when the app
            // starts.
            Store.SeedOwned("puyotto_subs", BillingClient.ProductType.Subs);
            Launch();
            Do("nav item4");
            var s = Screen();
            Assert.True(ViewModelMain.blSubs);
            // The expected text holds a literal backslash-n as the screen renders it, followed by
            // the date the app stored under SubsExpDate.
            Assert.Contains("定期購入中です。\\n(開始日:" + Prefs("Rewarded").GetString("SubsExpDate", null), s);
            Assert.Contains("\"¥250/1回  詳細\" disabled", s);
            Assert.Contains("\"¥300/月  詳細\" disabled", s);
            // The gift button alone stays enabled, since the newline directly follows its label.
            Assert.Contains("\"¥150/1口  詳細\"\n", s);
        }

        [Fact]
        public void SeededGiftAddsItsQuantityAndUnlocksNothing()
        {
            Launch();
            Do("nav item4", "tap btnProductDetail:3");
            // Quantity 3 on a fresh counter (default 0) must give exactly 3, and no pass expiry
            // may be written.
            Store.SeedNextOutcome(PurchaseState.Purchased, 3);
            Do("tap btnBuyProduct");
            Assert.Contains("title: 購入成功", Screen());
            Assert.Equal(3, Prefs("Purchase").GetInt("puyotto_gift150_num", 0));
            Assert.Null(Prefs("Rewarded").GetString("ViewExpDate", null));
        }

        [Fact]
        public void PurchaseErrorStoresItsCodeNameAndShowsFailure()
        {
            Launch();
            Do("nav item4", "tap btnProductDetail");
            Store.SeedNextOutcome(BillingResponseCode.ItemAlreadyOwned);
            Do("tap btnBuyProduct");
            Assert.Contains("title: 購入失敗", Screen());
            // The response code is stored under its enum name as text.
            Assert.Equal("ItemAlreadyOwned", Prefs("Purchase").GetString("BillingResponseCode", null));
        }
    }
}
