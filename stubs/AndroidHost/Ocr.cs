// Stand-in for tess-two (Com.Googlecode.Tesseract.Android) and ML Kit text recognition (Xamarin.Google.MLKit.Vision):
// both hand the image region to Debian's `tesseract` command (packages tesseract-ocr, tesseract-ocr-eng and
// tesseract-ocr-jpn); TessBaseAPI reads with the tessdata folder under the path the app passes, ML Kit with Debian's.
using System;
using System.Diagnostics;
using System.IO;
using Android.Gms.Tasks;
using Android.Graphics;
using Xamarin.Google.MLKit.Vision.Common;

namespace StandIn
{
    public static class Tesseract
    {
        /// <summary>Debian's tessdata folder, which the ML Kit recognisers read with.</summary>
        internal const string SystemTessdata = "/usr/share/tesseract-ocr/5/tessdata";

        /// <summary>Runs `tesseract` on the bitmap and returns its text, trimmed.</summary>
        internal static string Read(Bitmap bitmap, string tessdata, string language, int pageSegMode)
        {
            string png = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "ocr-" + Guid.NewGuid().ToString("N") + ".png");
            try
            {
                using (FileStream file = File.Create(png)) Png.Save(bitmap, file);
                var start = new ProcessStartInfo("tesseract") { RedirectStandardOutput = true, RedirectStandardError = true, StandardOutputEncoding = System.Text.Encoding.UTF8 };
                foreach (string arg in new[] { png, "stdout", "--tessdata-dir", tessdata, "-l", language, "--psm", pageSegMode.ToString() }) start.ArgumentList.Add(arg);
                using Process process = Process.Start(start);
                process.BeginErrorReadLine();
                string text = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return text.Trim();
            }
            finally { File.Delete(png); }
        }
    }
}

namespace Com.Googlecode.Tesseract.Android
{
    public class TessBaseAPI : Java.Lang.Object
    {
        private string tessdata, language;
        private Bitmap image;
        private int left, top, width, height;

        /// <summary>As tess-two: the data must be at datapath/tessdata/language.traineddata; false when it is not.</summary>
        public bool Init(string datapath, string language)
        {
            string dir = System.IO.Path.Combine(datapath, "tessdata");
            bool found = File.Exists(System.IO.Path.Combine(dir, language + ".traineddata"));
            (tessdata, this.language) = found ? (dir, language) : (null, null);
            return found;
        }

        public void SetImage(Bitmap bmp) { image = bmp; (left, top, width, height) = (0, 0, bmp.Width, bmp.Height); }

        public void SetRectangle(Rect rect) => (left, top, width, height) = (rect.Left, rect.Top, rect.Width(), rect.Height());

        /// <summary>Reads the rectangle of the image (the engine's default page mode, one block); null when not initialised.</summary>
        public string UTF8Text => language == null || image == null ? null
            : StandIn.Tesseract.Read(Bitmap.CreateBitmap(image, left, top, width, height, null, false), tessdata, language, 6);
    }
}

namespace Xamarin.Google.MLKit.Vision.Common
{
    public class InputImage : Java.Lang.Object
    {
        internal Bitmap bitmap;
        public static InputImage FromBitmap(Bitmap bitmap, int rotationDegrees) => new InputImage { bitmap = bitmap };
    }
}

namespace Xamarin.Google.MLKit.Vision.Text
{
    public class Text : Java.Lang.Object
    {
        private readonly string text;
        internal Text(string text) { this.text = text; }
        public string GetText() => text;
    }

    public interface ITextRecognizer : global::Android.Runtime.IJavaObject
    {
        Task Process(InputImage image);
    }

    public static class TextRecognition
    {
        public static ITextRecognizer GetClient(Japanese.JapaneseTextRecognizerOptions options) => new Recognizer("jpn");
        public static ITextRecognizer GetClient(Latin.TextRecognizerOptions options) => new Recognizer("eng");

        /// <summary>Reads the whole image (automatic page layout) at once; the task hands the text to its listeners.</summary>
        private sealed class Recognizer : Java.Lang.Object, ITextRecognizer
        {
            private readonly string language;
            public Recognizer(string language) { this.language = language; }
            public Task Process(InputImage image) => new Task(new Text(StandIn.Tesseract.Read(image.bitmap, StandIn.Tesseract.SystemTessdata, language, 3)));
        }
    }
}

namespace Xamarin.Google.MLKit.Vision.Text.Japanese
{
    public class JapaneseTextRecognizerOptions : Java.Lang.Object
    {
        public class Builder : Java.Lang.Object
        {
            public JapaneseTextRecognizerOptions Build() => new JapaneseTextRecognizerOptions();
        }
    }
}

namespace Xamarin.Google.MLKit.Vision.Text.Latin
{
    public class TextRecognizerOptions : Java.Lang.Object
    {
        public static TextRecognizerOptions DefaultOptions { get; } = new TextRecognizerOptions();
    }
}

namespace Google.MLKit.Vision.Text
{
    public static class VisionTextPlaceholder { }
}

namespace Google.MLKit.Vision.Text.Japanese
{
    public static class JapaneseTextPlaceholder { }
}
