/*
 * Drives LayerService's panels directly. The constructor resets the static mode flags, which
 * outlive each service, and StartOverlay sends the home page's start intent with the capture
 * consent already in it. Tests then issue Do commands (taps, picker values, touch drags) and
 * assert on LayerService, ResultView and NazoriAnalyzeAI statics, saved preferences and window
 * layout parameters. An analysis needs a saved area, so CalibrateAndAnalyse must come before any
 * plain Analyse. Several tests close and restart the overlay to check what a new start keeps.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Media.Projection;
using Android.Views;
using Android.Widget;
using Google.Android.Material.Chip;
using StandIn;
using Xunit;
using static PuyottoAnlyzer.Tests.OverlayTests;

namespace PuyottoAnlyzer.Tests
{
    /// <summary>The overlay's panels, with LayerService started as the home page starts it.</summary>
    public class PanelTests : PhoneTest
    {
        /// <summary>
        /// A next row of types 2 to 5 only.
        /// </summary>
        private static readonly int[] Next = { 2, 3, 4, 5, 2, 3, 4, 5 };

        public PanelTests()
        {
            // Statics outlive a service, as in one process; the home page sets these before the start.
            LayerService.blHeartDelMode = LayerService.blOjamaPuyoDelMode = LayerService.blNazorikesiAutoNinshikiMode = LayerService.blOneChainMode = false;
            LayerService.blHeartNotNazoriMode = LayerService.blPrizmNotNazoriMode = LayerService.blAutoAnalyzeMode = LayerService.blNazoriSupportMode = false;
            NazoriAnalyzeAI.blHeartDelMode = NazoriAnalyzeAI.blOjamaPuyoDelMode = NazoriAnalyzeAI.blOneChainMode = NazoriAnalyzeAI.blNurikaeSupportMode = NazoriAnalyzeAI.blAutoAnalyzeMode = NazoriAnalyzeAI.blNazoriSupportMode = false;
            // The default deletion method, recognition method and screenshot setting these tests
            // assume.
            NazoriAnalyzeAI.strDeleteMethod = "hitofude";
            ResultView.blNazorikesiAuto = false;
            LayerService.m_strNazoriNinshikiMethod = "pattern1";
            LayerService.m_strScreenShotSave = "false";
        }

        /// <summary>Starts LayerService with the intent Fragment_Home builds and the consent the capture prompt returns.</summary>
        private static void StartOverlay(int hoursAgo = 0)
        {
            // Granted up front, so the service can add its windows without a prompt.
            Phone.OverlayPermission = true;
            // Builds and sends the intent on the phone's thread.
            Phone.Run(() =>
            {
                var context = Application.Context;
                var intent = new Intent(context, typeof(LayerService));
                intent.AddFlags(ActivityFlags.NewTask);
                intent.PutExtra("request", "start_service_normal");
                intent.PutExtra("DensityDpi", (int)context.Resources.DisplayMetrics.DensityDpi);
                intent.PutExtra("blSubs", ViewModelMain.blSubs);
                // StartDateTime is now minus hoursAgo in the Japanese-locale "yyyy/MM/dd HH:mm:ss"
                // form; hoursAgo 2 makes the session two hours old for the expiry test.
                var start = Java.Util.Calendar.GetInstance(new Java.Util.Locale("ja", "JP", "JP"));
                start.Add(Java.Util.CalendarField.Hour, -hoursAgo);
                intent.PutExtra("StartDateTime", new Java.Text.SimpleDateFormat("yyyy/MM/dd HH:mm:ss", new Java.Util.Locale("ja", "JP", "JP")).Format(start.Time));
                // The data extra is the screen-capture intent carrying the Phone's consent extra,
                // the result the capture prompt gives.
                intent.PutExtra("data", new Intent(MediaProjectionManager.ActionScreenCapture).PutExtra(Phone.ConsentExtra, true));
                context.StartForegroundService(intent);
            });
            // Lets the service finish starting and add its windows before the test goes on.
            Phone.Idle();
        }

        /// <summary>AnalysisTests' full board on the synthetic game screen.</summary>
        private static void ShowBoard()
        {
            // The bitmap is built on the test's thread and handed to the phone inside Run.
            var b = GameScreen(AnalysisTests.BoardFull, Next);
            Phone.Run(() => Phone.SetScreen(b));
        }

        /// <summary>Calibrates on the board with 読込 and runs one analysis with 解析.</summary>
        private static List<System.Drawing.Point> CalibrateAndAnalyse()
        {
            // Saves on the current screen without choosing a skin.
            Do("tap fab_setting", "tap btnSave");
            Assert.True(ToastShown(SavedToast));
            // Waits until calibration has also stored a nonzero average colour.
            Assert.True(Until(() => LayerService.intAverageColor != 0));
            return Analyse();
        }

        private static List<System.Drawing.Point> Analyse()
        {
            Do("tap fab_camera");
            // Polls until a best route exists and returns its cells in deletion order.
            Assert.True(Until(() => LayerService.resultView.BestNode != null));
            return LayerService.resultView.BestNode.DeletePuyoPointOrder;
        }

        [Fact]
        public void SettingsPanelSetsTheSearchAndResetPutsItBack()
        {
            // Nurikae support on, so the nurikae switches in the settings panel apply.
            NazoriAnalyzeAI.blNurikaeSupportMode = true;
            StartOverlay();
            Do("tap fab_setting", "tap swi2", "tap btnOptions", "set NazorikeshiNumPicker 8", "tap btnPriorityMiddle", "set threadNumPicker 3",
               "tap btnGourmetModeChance", "tap nurikaeswi1", "tap nurikaeswi3");

            Assert.False(LayerService.DispStates[2]);
            // Expected values after these settings: maximum trace count "8", priority 2, beam band
            // 2000, mode 2.
            Assert.Equal(("8", 2, 2000, 2), (LayerService.strMaxNazori, LayerService.intYusen, NazoriAnalyzeAI.BEAM_BAND, NazoriAnalyzeAI.intMode));
            // Each tapped nurikae switch flips from its default: 1 turns off, 3 turns on.
            Assert.Equal(new[] { false, true }, new[] { LayerService.DispStatesNurikae[1], LayerService.DispStatesNurikae[3] });
            Assert.False(LayerService.overLaySetting.FindViewById<CompoundButton>(Resource.Id.nurikaeswi1).Checked);

            // Reset puts back the defaults, including a maximum trace count of 5.
            Do("tap btnDesginReset");
            Assert.True(LayerService.DispStates[2]);
            Assert.True(LayerService.overLaySetting.FindViewById<CompoundButton>(Resource.Id.swi2).Checked);
            Assert.Equal("5", LayerService.strMaxNazori);
        }

        [Fact]
        public void ChosenPresetRestoresItsSwitchesAndBoardArea()
        {
            StartOverlay();
            // Preset 2 is chosen, the manual frame is moved up one step and decided, swi3 is
            // switched off, and preset 2 is saved.
            Do("tap fab_preset", "tap rdbPreset2", "tap fab_setting", "tap btnSaveManual", "tap btnUp", "tap btnDecide", "tap swi3", "tap btnPresetSave");
            var saved = new Rect(ResultView.rctPuyoArea);
            // 1573 is one pixel above preset 1's top of 1574, the btnUp step.
            Assert.Equal(1573, saved.Top);

            Do("tap rdbPreset1");
            Assert.True(LayerService.DispStates[3]);
            Assert.Equal(1574, ResultView.rctPuyoArea.Top);

            Do("tap rdbPreset2");
            Assert.False(LayerService.DispStates[3]);
            Assert.False(LayerService.overLaySetting.FindViewById<CompoundButton>(Resource.Id.swi3).Checked);
            Assert.Equal((saved.Left, saved.Top, saved.Right, saved.Bottom), (ResultView.rctPuyoArea.Left, ResultView.rctPuyoArea.Top, ResultView.rctPuyoArea.Right, ResultView.rctPuyoArea.Bottom));
            // Next points are derived from the restored area, 31 px below its top.
            Assert.Equal(saved.Top + 31, ResultView.NextPuyoPoints[0].Y);
        }

        [Fact]
        public void ManualFramesAreDraggedDecidedAndSavedAsTheAreas()
        {
            StartOverlay();
            // Each touch names a view and coordinate pairs to drag through.
            Do("tap fab_setting", "tap btnSaveManual",
               "touch overlay_puyo_area/tvPosition 500 1600 500 1500 500 1500",
               "touch overlay_trace_num_area/tvPosition 350 40 360 100 360 100",
               "tap btnNext", "tap btnUp", "tap btnKaijo", // in the move mode the aspect group keeps the arrows
               "tap btnSizeOne", "tap btnNext", "tap btnLeft", "tap btnDecide",
               // Decide cleared the cell points: the lock and change layers ignore a tap.
               "tap fab_lock", "touch resizeLinearLayout 500 2000", "tap fab_lock", "tap fab_change", "touch changeLinearLayout 500 2000", "tap fab_change",
               "tap btnManualSave");
            Assert.True(ToastShown(SavedToast));

            var pref = Application.Context.GetSharedPreferences("pref", FileCreationMode.Private);
            // The width is 1079 and the bottom is the top plus 1079·49/64 in integers: 52871 / 64
            // = 826, so 1473 + 826 = 2299.
            Assert.Equal((0, 1473, 1079, 1473 + 1079 * 49 / 64), (pref.GetInt("PuyoAreaLeft", -1), pref.GetInt("PuyoAreaTop", -1), pref.GetInt("PuyoAreaRight", -1), pref.GetInt("PuyoAreaBottom", -1)));
            Assert.Equal(79, pref.GetInt("TraceNumAreaTop", -1));
            // After saving, the frame and the manual-save layout are hidden.
            Assert.False(LayerService.overLayPuyoArea.FindViewById<View>(Resource.Id.framePuyoArea).IsShown);
            Assert.False(LayerService.overLayManualSave.FindViewById<View>(Resource.Id.overLayManualSaveLayout).IsShown);
        }

        [Fact]
        public void LockedCellIsNeverInTheNextRoute()
        {
            StartOverlay();
            ShowBoard();
            // The first cell of the current best route.
            var cell = CalibrateAndAnalyse()[0];

            // Touches that cell's centre in the lock layer.
            Do("tap fab_lock", $"touch resizeLinearLayout {92 + 128 * cell.X} {RowY[cell.Y]}");
            Assert.True(ResultView.NotDelPuyoPoints[cell.X + 8 * cell.Y]);

            // The next analysis must route round the locked cell.
            Assert.DoesNotContain(cell, Analyse());
        }

        [Fact]
        public void ChangedColourIsUsedByTheNextAnalysisAndChipsFollowTheUnlockedModes()
        {
            // One-chain mode is set before the start, as the home page would set it.
            LayerService.blOneChainMode = true;
            StartOverlay();
            ShowBoard();
            CalibrateAndAnalyse();

            // 60 px right of cell 0's centre: inside half the column pitch (64), outside half the row pitch (60).
            Do("tap fab_change", "tap rb4", "tap rbG", "touch changeLinearLayout 152 1436", "tap rb2", "tap chip1");
            // The change is stored for cell 0 as colour 5.
            Assert.Equal(5, ResultView.ChangePuyoColors[0]);
            Assert.True(NazoriAnalyzeAI.blOneChainMode);
            // Heart mode has no expiry seeded, so its chip is disabled.
            Assert.False(LayerService.overLayChangeMenu.FindViewById<Chip>(Resource.Id.chipH).Enabled);

            Analyse();
            // The next analysis reads the changed colour for cell 0.
            Assert.Equal(5, LayerService.resultView.PuyoColors[0]);
        }

        [Fact]
        public void PanelsCollapseDragAndComeBackWhereTheyWereAtTheNextStart()
        {
            // Switches on the resume setting, so the next start restores panel positions.
            Launch();
            Do("nav item3", "set ResumeChkPreferenceKey true");
            StartOverlay();
            // Taps save twice, then drags the move handles and the change menu.
            Do("tap fab_save", "tap fab_save",
               "touch img_move 100 100 100 200 100 200",
               "touch btn_move_view 1000 500 1000 600 1000 600",
               "tap fab_change", "touch changeMenu 500 500 520 560 520 560");
            Assert.True(LayerService.overLayScaling.FindViewById<View>(Resource.Id.btnLock).IsShown);
            // The change menu's window ends at y 435 after the drag.
            Assert.Equal(435, Phone.Windows.Single(w => w.Root == LayerService.overLayChangeMenu).Params.Y);

            Do("tap fab_close");
            // The restart must read back the saved positions.
            StartOverlay();
            var main = Phone.Windows.Single(w => w.Root.LayoutName == "overlay_main").Params;
            var scaling = Phone.Windows.Single(w => w.Root.LayoutName == "overlay_scaling").Params;
            Assert.Equal((250, 580, GravityFlags.End | GravityFlags.Top), (main.Y, scaling.Y, scaling.Gravity));
        }

        [Fact]
        public void ExpiredModesTurnOffAfterAnAnalysisAnHourAfterStart()
        {
            // Fixed dates far in the past and future, so the outcome does not depend on the clock.
            const string past = "2000/01/01 00:00:00", ahead = "2999/01/01 00:00:00";
            var rewarded = Application.Context.GetSharedPreferences("Rewarded", FileCreationMode.Private).Edit();
            rewarded.PutString("HeartDelModeExpDate", past).PutString("NazoriExpDate", past).PutString("OjamaDelModeExpDate", ahead)
                .PutString("HeartNotTraceModeExpDate", ahead).PutString("PrizmNotTraceModeExpDate", past).PutString("AutoAnalyzeModeExpDate", past).Commit();
            // Mode flags on as the home page would leave them, expired or not.
            LayerService.blHeartDelMode = LayerService.blNazorikesiAutoNinshikiMode = LayerService.blOjamaPuyoDelMode = true;
            LayerService.blHeartNotNazoriMode = LayerService.blPrizmNotNazoriMode = LayerService.blAutoAnalyzeMode = true;
            NazoriAnalyzeAI.blHeartDelMode = NazoriAnalyzeAI.blOjamaPuyoDelMode = NazoriAnalyzeAI.blAutoAnalyzeMode = true;
            // Starting two hours back puts the session past the one-hour mark.
            StartOverlay(hoursAgo: 2);
            var menu = LayerService.overLayChangeMenu;
            // Before the check, the Heart chip is on and the trace-count chip is enabled.
            Assert.True(menu.FindViewById<Chip>(Resource.Id.chipH).Checked && menu.FindViewById<Chip>(Resource.Id.chipAns).Enabled);

            // A long tap on btnSaveManual runs the step that checks expiry; the test waits for the
            // Heart chip to become disabled.
            Do("tap fab_setting", "longtap btnSaveManual");
            Assert.True(Until(() => !menu.FindViewById<Chip>(Resource.Id.chipH).Enabled));
            // The toast comes after every expired mode's flag and chip, which the worker and the looper change apart.
            Assert.True(ToastShown("有効期限が切れて使用できなくなったモードがあります。"));

            Assert.False(menu.FindViewById<Chip>(Resource.Id.chipH).Checked || NazoriAnalyzeAI.blHeartDelMode || LayerService.blHeartDelMode);
            Assert.True(menu.FindViewById<Chip>(Resource.Id.chipO).Checked && menu.FindViewById<Chip>(Resource.Id.chipO).Enabled && NazoriAnalyzeAI.blOjamaPuyoDelMode);
            // Each no-trace mode by its own expiry.
            Assert.True(menu.FindViewById<Chip>(Resource.Id.chipNN).Enabled && LayerService.blHeartNotNazoriMode);
            Assert.False(menu.FindViewById<Chip>(Resource.Id.chipNPN).Enabled || LayerService.blPrizmNotNazoriMode);
            // The trace-count mode is checked while it is in use; unlocked but off (chipAns unchecked), it stays.
            Assert.True(menu.FindViewById<Chip>(Resource.Id.chipAns).Enabled && LayerService.blNazorikesiAutoNinshikiMode);
            // The expired real-time mode leaves only the one-shot analyse control.
            Assert.False(menu.FindViewById<Chip>(Resource.Id.chipRT).Enabled || LayerService.overLayView.FindViewById<View>(Resource.Id.fab_camera_auto).IsShown);
            Assert.True(LayerService.overLayView.FindViewById<View>(Resource.Id.fab_camera).IsShown);
        }
    }
}
