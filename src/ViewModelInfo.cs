/*
 * Builds the version label for display by asking the package manager for the installed package's
 * version name.
 */
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using System;
using AndroidX.Lifecycle;

namespace PuyottoAnlyzer
{
    public class ViewModelInfo : ViewModel
    {
        //バージョン情報
        public string GetVersionName(PackageManager pm, string strPackageName)
        {
            string strVersionName = "";


            try
            {
                // Build.VERSION_CODES.TIRAMISU=APIレベル33以上
                if ((int)Build.VERSION.SdkInt >= 33)//TIRAMISU
                {
                    // Repeats the level-33 test in a form the .NET platform analyzer recognises,
                    // allowing the flags-object overload of GetPackageInfo; older systems use the
                    // int-flag overload below.
                    if (OperatingSystem.IsAndroidVersionAtLeast(33))
                    {
                        strVersionName = pm.GetPackageInfo(strPackageName, PackageManager.PackageInfoFlags.Of(0)).VersionName;
                    }
                }
                else
                {
                    strVersionName = pm.GetPackageInfo(strPackageName, 0).VersionName;
                }
            }
            catch (PackageManager.NameNotFoundException e)
            {
                e.PrintStackTrace();
            }
            return "Version " + strVersionName;
        }
    }
}
