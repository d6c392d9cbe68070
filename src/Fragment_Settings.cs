/*
 * Inflates the settings layout and puts a new PuyottoSettingFragment into its prefFrame container.
 */
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;

namespace PuyottoAnlyzer
{
    public class Fragment_Settings : Fragment
    {
        private View mSettingsView;

        public override View? OnCreateView(LayoutInflater inflater, ViewGroup? container, Bundle? savedInstanceState)
        {
            mSettingsView = inflater.Inflate(Resource.Layout.fragment_settings, container, false);
            // This page's child fragment manager ties the settings list to it, and Commit only
            // schedules the transaction, so prefFrame is looked up in the returned view.
            var transaction = ChildFragmentManager.BeginTransaction();
            transaction.Replace(Resource.Id.prefFrame, new PuyottoSettingFragment());
            transaction.Commit();

            return mSettingsView;
        }
    }
}
