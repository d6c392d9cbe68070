/*
 * Inflates the info layout and shows in its version text view the version name that ViewModelInfo
 * reads for this app's own package.
 */
using Android.OS;
using Android.Text.Method;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using AndroidX.Lifecycle;
using Java.Lang;

namespace PuyottoAnlyzer
{
    public class Fragment_Info : Fragment
    {
        private View mInfoView;
        public ViewModelInfo mViewModelInfo;

        public override View? OnCreateView(LayoutInflater inflater, ViewGroup? container, Bundle? savedInstanceState)
        {
            mInfoView = inflater.Inflate(Resource.Layout.fragment_info, container, false);
            // The view model is scoped to this fragment, so views created again during the
            // fragment's life get the same instance.
            mViewModelInfo = (ViewModelInfo)new ViewModelProvider(this).Get(Class.FromType(typeof(ViewModelInfo)));
            TextView tvVersion = mInfoView.FindViewById<TextView>(Resource.Id.tvVersion);
            tvVersion.Text = mViewModelInfo.GetVersionName(Context.PackageManager, Context.PackageName);

            return mInfoView;
        }
    }
}
