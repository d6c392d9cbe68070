/*
 * Drives MainActivity on the simulated Phone to test the home page. Each test seeds shared
 * preferences, mostly the "Rewarded" file with a per-mode "…Checked" switch and "…ExpDate" string,
 * then calls Launch and issues Do commands (taps, dialog buttons, prompt answers). It then asserts
 * on dialogs, toasts, chip states, static flags of LayerService, NazoriAnalyzeAI and
 * Fragment_Home, and the Phone's services, windows and activities. Expiry strings are written
 * relative to now, so a date ahead counts as unlocked and one behind as expired. Static flags are
 * read directly, so each check relies on the app having written them during the preceding command.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using AndroidX.Preference;
using StandIn;
using Xunit;
using AlertDialog = AndroidX.AppCompat.App.AlertDialog;
using Chip = Google.Android.Material.Chip.Chip;

namespace PuyottoAnlyzer.Tests
{
    /// <summary>The home page's modes, rewarded ads, help, banner and the overlay starts, through MainActivity as the phone runs it.</summary>
    public class HomeTests : PhoneTest
    {
        /// <summary>
        /// Reopens the same private preferences file on each use; values committed here are what
        /// the activity reads on its next launch, which is why tests seed before Launch or relaunch
        /// after editing.
        /// </summary>
        private static ISharedPreferences Rewarded => Application.Context.GetSharedPreferences("Rewarded", FileCreationMode.Private);
        /// <summary>
        /// Formats now plus the given days in the invariant "yyyy/MM/dd HH:mm:ss" form the app
        /// parses back, e.g. Days(-1) gives yesterday at this time, an expired date; the invariant
        /// culture keeps the separators fixed whatever the phone's locale.
        /// </summary>
        private static string Days(double days) => DateTime.Now.AddDays(days).ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture);
        /// <summary>
        /// Looks titles and messages up from resources so the asserts compare against the same text
        /// the app shows.
        /// </summary>
        private static string Text(int resId) => Application.Context.GetString(resId);
        /// <summary>
        /// The most recently shown AlertDialog, or null when none is open; chained dialogs are read
        /// through the last one.
        /// </summary>
        private static AlertDialog Dialog => Phone.Dialogs.OfType<AlertDialog>().LastOrDefault();
        /// <summary>
        /// Reads the chip's state inside Phone.Run so it is taken on the phone's thread; the cast
        /// expects the found view to be a Material Chip.
        /// </summary>
        private static bool Checked(string chip) => Phone.Run(() => ((Chip)Phone.Find(chip)).Checked);

        [Fact]
        public void ChipsShowTheSavedSwitchOnlyWhileTheModeIsUnlocked()
        {
            // Both modes have their saved switch on, but Heart expires tomorrow and Prizm expired
            // yesterday, so only Heart should be restored as checked.
            Rewarded.Edit().PutBoolean("HeartDelModeChecked", true).PutString("HeartDelModeExpDate", Days(1))
                .PutBoolean("PrizmDelModeChecked", true).PutString("PrizmDelModeExpDate", Days(-1)).Commit();

            Launch();

            // Picks the id of every chip the screen dump prints as `Chip #id "label" checked`; the
            // expected list holds exactly one id.
            var on = Regex.Matches(Screen(), "Chip #(\\w+) \"[^\"]*\" checked").Select(m => m.Groups[1].Value);
            Assert.Equal(new[] { "chipHeartDelMode" }, on);
            // The restored switch must reach both the overlay's and the analyser's static flags,
            // not just the chip.
            Assert.True(LayerService.blHeartDelMode && NazoriAnalyzeAI.blHeartDelMode);
            Assert.False(LayerService.blPrizmDelMode || NazoriAnalyzeAI.blPrizmDelMode);
        }

        [Fact]
        public void UnlockedChipSavesItsSwitchAndSelectsTheMode()
        {
            // Only an expiry is seeded and no saved switch, so the chip starts unchecked and the
            // tap turns it on.
            Rewarded.Edit().PutString("OjamaDelModeExpDate", Days(1)).Commit();
            Launch();

            Do("tap chipOjamaDelMode");

            // An unlocked mode opens no dialog; the tap alone persists the switch and sets the
            // analyser flag.
            Assert.Empty(Phone.Dialogs);
            Assert.True(Rewarded.GetBoolean("OjamaDelModeChecked", false));
            Assert.True(NazoriAnalyzeAI.blOjamaPuyoDelMode);
        }

        [Fact]
        public void ExpiredChipShowsTheExpiredDialogAndCancelUnchecksIt()
        {
            // Nothing is seeded, so Prizm has no expiry date and counts as expired.
            Launch();

            Do("tap chipPrizmDelMode");
            Assert.Equal(Text(Resource.String.expired), Dialog.Title);
            Assert.Equal(Text(Resource.String.mode_is_expired), Dialog.Message);
            // The negative button cancels, and the chip must not stay checked.
            Do("dialog negative");

            Assert.False(Checked("chipPrizmDelMode"));
            Assert.False(NazoriAnalyzeAI.blPrizmDelMode);
        }

        [Fact]
        public void TraceSupportChipAsksForTheAccessibilityServiceFirst()
        {
            Launch();

            // Accessibility is off here, so the tap opens the permit dialog and leaves the chip
            // unchecked.
            Do("tap chipNazoriSupportMode");
            Assert.Equal(Text(Resource.String.permit), Dialog.Title);
            Assert.False(Checked("chipNazoriSupportMode"));
            // The positive button only opens the system accessibility settings; the switch is not
            // saved.
            Do("dialog positive");

            Assert.Contains("system screen opened: android.settings.ACCESSIBILITY_SETTINGS", Screen());
            Assert.False(Rewarded.GetBoolean("NazoriSupportModeChecked", false));
        }

        [Fact]
        public void WatchedAdMovesThatModesExpiryAndChecksItsChip()
        {
            Launch();
            // Keeps the ad loaded at launch so the test can check that a different one is loaded
            // after it is shown.
            var ad = ViewModelMain.mRewardedAd;

            // The positive button on the expired dialog shows the rewarded ad, and the reward
            // writes the new expiry.
            Do("tap chipDoujiDelMode", "dialog positive");

            var expiry = DateTime.ParseExact(Rewarded.GetString("DoujiDelModeExpDate", null), "yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture);
            // The expiry is written at tap time with whole seconds, so it falls in the last minute
            // before now plus one day; e.g. a tap at 12:00:00 checked at 12:00:02 accepts 11:59:02
            // to 12:00:02 the next day.
            Assert.InRange(expiry, DateTime.Now.AddDays(1).AddMinutes(-1), DateTime.Now.AddDays(1));
            Assert.True(Checked("chipDoujiDelMode"));
            Assert.True(LayerService.blDoujiDelMode && NazoriAnalyzeAI.blDoujiDelMode);
            Assert.NotNull(ViewModelMain.mRewardedAd);
            // A shown ad is replaced by a fresh load, so the field holds a new object afterwards.
            Assert.NotSame(ad, ViewModelMain.mRewardedAd);
        }

        [Fact]
        public void WithNoAdLoadedTheToastSaysSoAndNothingUnlocks()
        {
            Launch();
            // Clearing the ad on the phone's thread makes the positive button find no ad.
            Phone.Run(() => { ViewModelMain.mRewardedAd = null; });

            Do("tap chipDoujiDelMode", "dialog positive");

            // The toast is matched by its exact text, while the expiry stays unset and the overlay
            // flag stays off.
            Assert.Contains("まだ広告が読み込めていません。動画をご覧になれない場合は一時的に有効になります。", Phone.Toasts);
            Assert.Null(Rewarded.GetString("DoujiDelModeExpDate", null));
            Assert.False(LayerService.blDoujiDelMode);
        }

        [Fact]
        public void SixHelpButtonsShowTheirCategoryHelp()
        {
            Launch();
            // Each help button id mapped to the title resource its dialog should show.
            var help = new Dictionary<string, int>
            {
                ["buttonCategoryHeartBoxHelp"] = Resource.String.category_heartbox_help_title,
                ["buttonCategoryPrisumBallHelp"] = Resource.String.category_prizmball_help_title,
                ["buttonCategoryChancePuyoHelp"] = Resource.String.category_chancepuyo_help_title,
                ["buttonCategoryOjamaPuyoHelp"] = Resource.String.category_ojamapuyo_help_title,
                ["buttonCategoryAutoSupportHelp"] = Resource.String.category_autosupport_help_title,
                ["buttonCategoryOtherSupportHelp"] = Resource.String.category_othersupport_help_title,
            };

            // Every dialog is closed with its neutral button before the next tap, so Dialog always
            // refers to the current one and none is left at the end.
            foreach (var (button, title) in help)
            {
                Do("tap " + button);
                Assert.Equal(Text(title), Dialog.Title);
                Do("dialog neutral");
            }
            Assert.Empty(Phone.Dialogs);
        }

        [Fact]
        public void BannerShowsOnlyOnceViewExpDateHasPassed()
        {
            // Reads the banner container's visibility on the phone's thread, since the view
            // belongs to the running activity.
            ViewStates Banner() => Phone.Run(() => Phone.TopActivity.FindViewById<FrameLayout>(Resource.Id.Ad_LinearLayout).Visibility);
            // A past ViewExpDate means the ad-free period is over, so the banner shows.
            Rewarded.Edit().PutString("ViewExpDate", Days(-1)).Commit();
            Launch();
            Assert.Equal(ViewStates.Visible, Banner());

            // Thirty days ahead, then a relaunch so the activity reads the new value and hides the
            // banner.
            Rewarded.Edit().PutString("ViewExpDate", Days(30)).Commit();
            Do("launch");

            Assert.Equal(ViewStates.Gone, Banner());
        }

        [Fact]
        public void StartThroughBothPromptsRunsLayerServiceAndFinishesTheApp()
        {
            // NAZORI_SPEED 5 is expected to reach MyAccessibilityService.m_NazoriSpeed, and
            // seekBarLevel 0 in "pref" to give NazoriAnalyzeAI.BEAM_BAND 500.
            PreferenceManager.GetDefaultSharedPreferences(Application.Context).Edit().PutInt("NAZORI_SPEED", 5).Commit();
            Application.Context.GetSharedPreferences("pref", FileCreationMode.Private).Edit().PutInt("seekBarLevel", 0).Commit();
            Launch();

            Do("tap buttonStart");
            // The two prompts come one at a time and in this order: overlay permission first, then
            // screen capture.
            Assert.Equal("overlay permission", Assert.Single(Phone.Prompts).Kind);
            Do("answer allow");
            Assert.Equal("screen capture", Assert.Single(Phone.Prompts).Kind);
            Do("answer allow");

            Assert.IsType<LayerService>(Assert.Single(Phone.Services).Value);
            Assert.True(Fragment_Home.blServiceFlg);
            Assert.Equal(5, MyAccessibilityService.m_NazoriSpeed);
            // Only the toast's start is compared.
            Assert.Contains(Phone.Toasts, t => t.StartsWith("対象のアプリが見つかりませんでした。"));
            Assert.Equal(500, NazoriAnalyzeAI.BEAM_BAND);
            // Starting the overlay finishes every activity.
            Assert.Empty(Phone.Activities);
            // The overlay windows are compared in creation order, with toast windows filtered out,
            // so adding or reordering a window fails this check.
            Assert.Equal(new[] { "overlay_puyo_area", "overlay_trace_num_area", "overlay_change", "overlay_lock", "overlay_result", "overlay_setting",
                "overlay_preset", "overlay_main", "overlay_scaling", "overlay_manual_save", "overlay_change_menu" },
                Phone.Windows.Select(w => w.Root.LayoutName).Where(n => n != "toast_anywhere"));
            Assert.Contains("foreground notification 1", Screen());
        }

        [Fact]
        public void DeniedScreenCaptureToastsAndStartsNothing()
        {
            Launch();

            // Overlay permission is allowed, but screen capture is denied.
            Do("tap buttonStart", "answer allow", "answer deny");

            Assert.Contains("アプリ実行に許可が必要です。許可してください。", Phone.Toasts);
            Assert.Empty(Phone.Services);
            // No activity is finished, so the one home activity remains.
            Assert.Single(Phone.Activities);
        }

        [Fact]
        public void ExpiredGachaModeStartsNothingUntilTheAdUnlocksIt()
        {
            // Accessibility is on before launch, so only the gacha mode's expiry stands before the
            // start.
            Do("accessibility on");
            Launch();

            Do("tap buttonGachaStart");
            Assert.Equal(Text(Resource.String.expired), Dialog.Title);
            // Watching the ad unlocks the mode but starts nothing, so the test taps start again.
            Do("dialog positive");
            Assert.Empty(Phone.Prompts);
            Assert.Empty(Phone.Services);

            // With the mode now unlocked, the second tap goes through both prompts.
            Do("tap buttonGachaStart", "answer allow", "answer allow");

            Assert.IsType<LayerServiceForGacha>(Assert.Single(Phone.Services).Value);
            Assert.True(Fragment_Home.blServiceForGachaFlg);
        }

        [Fact]
        public void EndStopsTheRunningOverlayAndEndsTheApp()
        {
            Launch();
            // The final "launch" brings the home page back, since starting the overlay finished
            // the app's activities.
            Do("tap buttonStart", "answer allow", "answer allow", "launch");
            Assert.Single(Phone.Services);

            // Ending stops the service, removes every window, finishes the activities, clears the
            // service flag and drops the billing support object.
            Do("tap buttonEndApp");

            Assert.Empty(Phone.Services);
            Assert.Empty(Phone.Windows);
            Assert.Empty(Phone.Activities);
            Assert.False(Fragment_Home.blServiceFlg);
            Assert.Null(ViewModelMain.mBillingSupport);
        }

        [Fact]
        public void SwitchingOnAnExpiredModeStopsTheRunningGachaOverlay()
        {
            // Gacha support is unlocked for a day, while Heart has no expiry and so is expired.
            Rewarded.Edit().PutString("GachaSupportModeExpDate", Days(1)).Commit();
            Do("accessibility on");
            Launch();
            Do("tap buttonGachaStart", "answer allow", "answer allow", "launch");
            Assert.Single(Phone.Services);

            // Tapping an expired mode's chip while the gacha overlay runs stops that service and
            // removes its windows.
            Do("tap chipHeartDelMode");

            Assert.Empty(Phone.Services);
            Assert.Empty(Phone.Windows);
            Assert.False(Fragment_Home.blServiceForGachaFlg);
        }

        [Fact]
        public void TesseractDictionariesAreCopiedFromTheAssetsOnce()
        {
            // The launch copies the eng and jpn Tesseract dictionaries from the app assets to
            // files/tesseract/tessdata.
            Launch();

            foreach (var lang in new[] { "eng", "jpn" })
            {
                var asset = File.ReadAllBytes(Path.Combine(Phone.AppDir, "Assets", "tessdata", lang + ".traineddata"));
                // Compares the copy to the asset byte for byte.
                Assert.True(asset.SequenceEqual(File.ReadAllBytes(Path.Combine(Phone.FilesDir.Path, "tesseract", "tessdata", lang + ".traineddata"))));
                Assert.Contains("辞書ファイルのコピーが完了しました(" + lang + ")。", Phone.Toasts);
            }
            // The list is cleared while holding its lock, so the clear does not interleave with
            // toasts added elsewhere.
            lock (Phone.Toasts) Phone.Toasts.Clear();
            // On relaunch the files already exist, so the copying toast must not appear.
            Do("launch");
            Assert.DoesNotContain("辞書ファイルをコピーしています。", Phone.Toasts);
        }
    }
}
