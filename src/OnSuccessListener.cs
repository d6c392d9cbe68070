/*
 * Hands the text that an ML Kit recogniser found to the TaskCompletionSource that
 * LayerService.GetNazorikeshiOCR waits on. The namespace PuyottoAnalyzer (spelled so) and the two
 * placeholders below exist because LayerService's parts name them in using lines.
 */
using System.Threading.Tasks;

namespace PuyottoAnalyzer
{
    public class OnSuccessListener : Java.Lang.Object, Android.Gms.Tasks.IOnSuccessListener
    {
        /// <summary>認識結果の受け渡し先</summary>
        private readonly TaskCompletionSource<string> tcs;

        public OnSuccessListener(TaskCompletionSource<string> tcs)
        {
            this.tcs = tcs;
        }

        /// <summary>認識した文字列を返す</summary>
        public void OnSuccess(Java.Lang.Object result)
        {
            tcs.SetResult(((Xamarin.Google.MLKit.Vision.Text.Text)result).GetText());
        }
    }
}

namespace PuyottoAnlyzer.Resources
{
    // Exists for `using PuyottoAnlyzer.Resources;` in LayerService.SettingsAndMainMenu.cs.
    static class Placeholder { }
}

namespace PuyottoAnlyzer
{
    // Exists for `using static PuyottoAnlyzer.ScreenCaptureService;` in LayerService.SettingsAndMainMenu.cs.
    public static class ScreenCaptureService { }
}
