/*
 * Tests show a game screen built by OverlayTests helpers, start the overlay with accessibility on,
 * and tap the auto button. They then watch the button label, the toasts and the dispatched
 * gestures. Start unlocks the auto mode in the Rewarded preferences before launch. Calibrate must
 * run before the loop, otherwise the loop stops with the save toast.
 * MyAccessibilityService.blAction is true while a traced gesture is in progress.
 */
using System.Globalization;
using Android.App;
using Android.Widget;
using StandIn;
using Xunit;
using static PuyottoAnlyzer.Tests.OverlayTests;

namespace PuyottoAnlyzer.Tests
{
    /// <summary>The auto button's loop analyses every tick and traces once the board stays still.</summary>
    public class TimerTests : PhoneTest
    {
        /// <summary>The auto-analysis mode unlocked and switched on, the overlay started on the game screen, accessibility on.</summary>
        private void Start()
        {
            // The expiry is one day ahead in the invariant "yyyy/MM/dd HH:mm:ss" format, so the
            // mode reads as unexpired.
            Application.Context.GetSharedPreferences("Rewarded", Android.Content.FileCreationMode.Private).Edit().PutBoolean("AutoAnalyzeModeChecked", true)
                .PutString("AutoAnalyzeModeExpDate", DateTime.Now.AddDays(1).ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture)).Commit();
            Start(GameScreen(Board, Next));
            Do("accessibility on");
        }

        private static string Label() => Phone.Run(() => ((Button)Phone.Find("btnAnalyzeRT")).Text);

        [Fact]
        public void StillScreenIsTracedOnceAndTheSecondTapStopsTheLoop()
        {
            Start();
            Calibrate();
            Assert.True(ToastShown(SavedToast));

            Do("tap fab_camera_auto");
            Assert.Equal("解析\nON", Label());
            Assert.True(Until(() => Phone.Gestures.Count == 1));
            Assert.True(MyAccessibilityService.blAction);
            // Half a second later there is still only one gesture, so nothing new is dispatched
            // while blAction stays set.
            Phone.Wait(500);
            Assert.Single(Phone.Gestures);
            Assert.True(Until(() => !MyAccessibilityService.blAction));
            Phone.Wait(500);

            // Once the first gesture ends, a second follows. Its first stroke does not continue,
            // which closes the trace.
            Assert.Equal(2, Phone.Gestures.Count);
            Assert.False(Phone.Gestures[1].GetStroke(0).WillContinue);
            Do("tap fab_camera_auto");
            Assert.Equal("解析\nOFF", Label());
        }

        [Fact]
        public void SupportModeLoopKeepsRunningAfterAnAnalysisAndTracesTheStillScreen()
        {
            Application.Context.GetSharedPreferences("Rewarded", Android.Content.FileCreationMode.Private).Edit().PutBoolean("NazoriSupportModeChecked", true)
                .PutString("NazoriSupportModeExpDate", DateTime.Now.AddDays(1).ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture)).Commit();
            Start();
            Calibrate();
            Assert.True(ToastShown(SavedToast));

            Do("tap fab_camera_auto");
            Assert.True(Until(() => Phone.Gestures.Count == 1));
            // The label still reads ON after a trace, showing that the support-mode loop keeps
            // running.
            Assert.Equal("解析\nON", Label());
        }

        [Fact]
        public void UncalibratedLoopStopsWithTheSaveToast()
        {
            Start();

            Do("tap fab_camera_auto");

            Assert.True(ToastShown("「設定」ボタンから保存を行ってください。解析結果を終了します。"));
            Assert.True(Until(() => Label() == "解析\nOFF"));
            // Without calibration, no gesture is ever dispatched.
            Assert.Empty(Phone.Gestures);
        }
    }
}
