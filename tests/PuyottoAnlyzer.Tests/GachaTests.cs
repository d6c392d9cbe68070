using Android.App;
using Android.Content;
using StandIn;
using Xunit;

namespace PuyottoAnlyzer.Tests
{
    /// <summary>The gacha overlay started as the phone starts it after the home page's gacha start, with the accessibility service on.</summary>
    public class GachaTests : PhoneTest
    {
        /// <summary>What the home page's start chain ends in: LayerServiceForGacha started with the extras Fragment_Home puts.</summary>
        private static void StartGacha()
        {
            Phone.OverlayPermission = true;
            Phone.SetAccessibility(true);
            var intent = new Intent(Application.Context, typeof(LayerServiceForGacha)).AddFlags(ActivityFlags.NewTask)
                .PutExtra("request", "start_service_gacha").PutExtra("DensityDpi", 420).PutExtra("StartDateTime", "2025/01/01 10:00:00");
            Application.Context.StartForegroundService(intent);
            Phone.Idle();
        }

        private static void SavePoints(params string[] points)
        {
            var editor = Application.Context.GetSharedPreferences("Gacha_Point", FileCreationMode.Private).Edit();
            for (int i = 0; i < points.Length; i++) editor.PutString("Gacha_Point" + i, points[i]);
            editor.Commit();
        }

        private static List<string> Taps() => Phone.Run(() => Phone.Gestures.Select(g => g.GetStroke(0).ToString()).ToList());

        private static bool WaitFor(Func<bool> done, int timeoutMs)
        {
            for (int waited = 0; !Phone.Run(done) && waited < timeoutMs; waited += 100) Phone.Wait(100);
            return Phone.Run(done);
        }

        private static bool ToastShown() => Phone.Windows.Any(w => w.Root.LayoutName == "toast_anywhere");

        private static string Tap(int x, int y) => "[(" + x + "," + y + ")] start=0 duration=100 willContinue=false";

        [Fact]
        public void FourDecidesStoreFourPointsThatANewStartLoads()
        {
            StartGacha();
            Do("tap buttonGachaSetting",
               "touch textTarget 0 0 -100 -200 -100 -200", "tap buttonDecide",
               "touch textTarget 0 0 100 0 100 0", "tap buttonDecide",
               "tap buttonDecide",
               "touch textTarget 0 0 0 300 0 300", "tap buttonDecide");
            Assert.True(WaitFor(ToastShown, 1000));
            Assert.True(WaitFor(() => !ToastShown(), 2500));
            Do("tap buttonGachaStop");
            StartGacha();

            Assert.Equal(new[] { "440,1000", "640,1200", "540,1200", "540,1500" },
                LayerServiceForGacha.m_GachaTouchPoint.Select(p => p.X + "," + p.Y));
        }

        [Fact]
        public void TouchOnTapsThePointsInTurnAndOffOnDuringAPassStartsNoSecondLoop()
        {
            SavePoints("100,200", "300,400", "500,600", "700,800");
            StartGacha();
            Do("tap buttonGachaStart");
            WaitFor(() => Phone.Gestures.Count >= 2, 7000);

            Assert.Equal(new[] { Tap(100, 200), Tap(300, 400) }, Taps());

            // OFF and ON during the pass: a second loop would tap point 0 within 0.5 s. Then OFF, so the
            // pass under way ends with points 2 and 3 and the next test gets none of its taps.
            Do("tap buttonGachaStart", "tap buttonGachaStart", "wait 1000", "tap buttonGachaStart");
            WaitFor(() => Phone.Gestures.Count >= 4, 8000);
            Assert.Equal(new[] { Tap(100, 200), Tap(300, 400), Tap(500, 600), Tap(700, 800) }, Taps());
        }

        [Fact]
        public void AfterStopNoFurtherTapComes()
        {
            SavePoints("100,200", "300,400", "500,600", "700,800");
            StartGacha();
            Do("tap buttonGachaStart", "wait 200", "tap buttonGachaStop");

            Assert.DoesNotContain(Phone.Windows, w => w.Root.LayoutName.StartsWith("overlay_gacha"));
            Assert.IsType<MainActivity>(Phone.TopActivity);

            // The first pass, under way, sends no tap at point 0 (0.5 s); the loop then ends instead of tapping point 1 at 5.5 s.
            Phone.Wait(6000);
            Assert.Empty(Taps());
        }
    }
}
