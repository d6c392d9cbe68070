// The stand-in phone: device settings, the running activities and services, system services, toasts, prompts and
// the record that `show` prints. It hosts the app's code as Android would; it is not part of the app.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Content;
using Android.Util;

namespace StandIn
{
    public static partial class Phone
    {
        public static int SdkInt { get; set; } = 28;
        public static int DisplayWidth { get; set; } = 1080;
        public static int DisplayHeight { get; set; } = 2400;
        public static float Density { get; set; } = 2.625f;
        public static int StatusBarHeight { get; set; } = 63;
        public static int NavigationBarHeight { get; set; } = 126;
        public static string PackageName { get; private set; } = "com.qualetix.puyottoanlyzer";
        public static string VersionName { get; private set; } = "1.0";

        /// <summary>The app's data folder (shared preferences, files); a setting, by default under the working folder.</summary>
        public static string DataDir { get; set; } = Path.Combine(Directory.GetCurrentDirectory(), "phone-data");
        public static Java.IO.File FilesDir { get { Directory.CreateDirectory(Path.Combine(DataDir, "files")); return new Java.IO.File(Path.Combine(DataDir, "files")); } }

        /// <summary>The app's assembly and the folder beside it that holds its res/ folder, manifest and assets.</summary>
        public static Assembly App { get; private set; }
        public static string AppDir { get; private set; }

        private static readonly List<string> record = new List<string>();

        /// <summary>Where the phone writes what it reports (standard output by default).</summary>
        public static TextWriter Out { get; set; } = Console.Out;

        public static void Print(string line) { lock (record) Out.WriteLine(line); }

        /// <summary>Keeps an event (toast, prompt, gesture…) for the next `show`.</summary>
        public static void Record(string line) { lock (record) record.Add(line); }

        public static List<string> TakeRecord() { lock (record) { var r = record.ToList(); record.Clear(); return r; } }

        public static readonly List<string> Toasts = new List<string>();

        public static void Toast(string text) { lock (Toasts) Toasts.Add(text); Record("toast: " + text); }

        /// <summary>Loads the app: its assembly, resources and manifest (package name, versionName).</summary>
        public static void Install(Assembly app, string appDir = null)
        {
            App = app;
            AppDir = appDir ?? Path.GetDirectoryName(app.Location);
            ResourceTable.Load(app, AppDir);
            var manifest = Path.Combine(AppDir, "Properties", "AndroidManifest.xml");
            if (File.Exists(manifest))
            {
                var doc = System.Xml.Linq.XDocument.Load(manifest);
                System.Xml.Linq.XNamespace android = "http://schemas.android.com/apk/res/android";
                PackageName = (string)doc.Root.Attribute("package") ?? PackageName;
                VersionName = (string)doc.Root.Attribute(android + "versionName") ?? VersionName;
            }
        }

        public static void FillMetrics(DisplayMetrics m)
        {
            m.WidthPixels = DisplayWidth;
            m.Density = Density;
            m.DensityDpi = (DisplayMetricsDensity)(int)(Density * 160);
        }
    }
}
