// Stand-in for Android.Content.Res: strings and string arrays from the app's res/values, the two framework dimens
// (status and navigation bar heights, settings of the phone), display metrics, and the app's assets.
using System.IO;
using Android.Util;

namespace Android.Content.Res
{
    public class Resources : Java.Lang.Object
    {
        internal static readonly Resources Instance = new Resources();
        private const int StatusBarHeightId = 0x01050000, NavigationBarHeightId = 0x01050001;

        public class NotFoundException : Java.Lang.RuntimeException
        {
            public NotFoundException(string name) : base("Resource ID " + name) { }
        }

        public DisplayMetrics DisplayMetrics { get { var m = new DisplayMetrics(); StandIn.Phone.FillMetrics(m); return m; } }

        public string GetString(int id) =>
            StandIn.ResourceTable.Strings.TryGetValue(StandIn.ResourceTable.NameOf(id) ?? "", out var s) ? s : throw new NotFoundException("#0x" + id.ToString("x"));

        public string[] GetStringArray(int id) =>
            StandIn.ResourceTable.Arrays.TryGetValue(StandIn.ResourceTable.NameOf(id) ?? "", out var a) ? a : throw new NotFoundException("#0x" + id.ToString("x"));

        public int GetIdentifier(string name, string defType, string defPackage)
        {
            if (defPackage == "android" && defType == "dimen")
                return name == "status_bar_height" ? StatusBarHeightId : name == "navigation_bar_height" ? NavigationBarHeightId : 0;
            return StandIn.ResourceTable.IdOf(defType, name);
        }

        /// <summary>
        /// Only the two framework bar heights resolve, so any other id throws, including dimens
        /// that Android would resolve.
        /// </summary>
        public int GetDimensionPixelSize(int id) => id switch
        {
            StatusBarHeightId => StandIn.Phone.StatusBarHeight,
            NavigationBarHeightId => StandIn.Phone.NavigationBarHeight,
            _ => throw new NotFoundException("#0x" + id.ToString("x")),
        };
    }

    public class AssetManager : Java.Lang.Object
    {
        internal static readonly AssetManager Instance = new AssetManager();

        /// <summary>
        /// Reads a plain file under the app folder's Assets directory, not a packaged asset.
        /// </summary>
        public Stream Open(string fileName) => File.OpenRead(Path.Combine(StandIn.Phone.AppDir, "Assets", fileName));
    }
}
