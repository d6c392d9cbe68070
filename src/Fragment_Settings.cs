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
            // The transaction uses the activity's fragment manager, and Commit only schedules it,
            // so prefFrame is looked up after the returned view is attached.
            var transaction = Activity.SupportFragmentManager.BeginTransaction();
            transaction.Replace(Resource.Id.prefFrame, new PuyottoSettingFragment());
            transaction.Commit();

            return mSettingsView;
        }
    }
}
