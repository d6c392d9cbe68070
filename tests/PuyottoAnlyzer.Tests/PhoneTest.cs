using PuyottoAnlyzer;
using StandIn;
using Xunit;

namespace PuyottoAnlyzer.Tests
{
    /// <summary>Each test gets a new stand-in phone with the app installed and a fresh data folder.</summary>
    public abstract class PhoneTest : IDisposable
    {
        protected readonly string DataDir = Path.Combine(Path.GetTempPath(), "puyotto-test-" + Guid.NewGuid().ToString("N"));

        protected PhoneTest()
        {
            Phone.Install(typeof(MainActivity).Assembly);
            Phone.Reset(DataDir);
            // Statics outlive a service, as in one process: no marks, repaint mode or gesture in flight left by an earlier test.
            ResultView.NotDelPuyoPoints = new bool[48];
            ResultView.ChangePuyoColors = new int[48];
            ResultView.ChangeNextPuyoColors = new int[8];
            NazoriAnalyzeAI.intMode = 0;
            MyAccessibilityService.blAction = false;
        }

        /// <summary>Launches MainActivity as the phone does for the launcher icon.</summary>
        protected MainActivity Launch()
        {
            var a = (MainActivity)Phone.Launch(typeof(MainActivity));
            Phone.Idle();
            return a;
        }

        /// <summary>Start on the home page with both prompts allowed, the phone showing the given screen.</summary>
        protected void Start(Android.Graphics.Bitmap screen)
        {
            Phone.SetScreen(screen);
            Launch();
            Do("tap buttonStart", "answer allow", "answer allow");
        }

        /// <summary>A typed command, as the user gives it.</summary>
        protected static void Do(params string[] commands)
        {
            foreach (var c in commands) Phone.Execute(c);
        }

        protected static string Screen() => Phone.Show();

        public virtual void Dispose()
        {
            var crash = Phone.LastCrash;
            Phone.Reset(Path.Combine(Path.GetTempPath(), "puyotto-test-idle"));
            try { Directory.Delete(DataDir, true); } catch (IOException) { }
            Assert.Null(crash);
        }
    }
}
