/*
 * Builds the settings screen from an XML preference resource and keeps each option's summary
 * showing its current choice followed by a fixed help text. OnCreatePreferences fills every
 * summary once. While the screen is visible, OnResume and OnPause register and unregister this
 * fragment as a shared-preferences listener, and OnSharedPreferenceChanged rewrites only the
 * summary whose key changed. A change of the game-form option also finishes the host activity,
 * starts MainActivity, applies a matching theme, ends and discards the billing connection held in
 * ViewModelMain, and recreates the activity.
 */
using Android.Content;
using Android.OS;
using Android.Util;
using AndroidX.Preference;

namespace PuyottoAnlyzer
{
    /// <summary>
    /// The fragment is its own change listener, so the listener's lifetime follows OnResume and
    /// OnPause.
    /// </summary>
    public class PuyottoSettingFragment : PreferenceFragmentCompat, ISharedPreferencesOnSharedPreferenceChangeListener
    {
        public override void OnCreatePreferences(Bundle savedInstanceState, string rootKey)
        {
            // This must run before any FindPreference call below. Those calls look up keys read
            // from string resources, and a key absent from the XML would yield null, making the
            // cast or the Summary access throw.
            SetPreferencesFromResource(Resource.Xml.root_preferences, rootKey);

            //設定値をサマリーに反映
            ListPreference pref1 = (ListPreference)FindPreference(GetString(Resource.String.GameForm));
            // The summary is the quoted entry label, a newline, then the option's help string.
            // Entry is the visible label of the chosen value, not the stored value.
            pref1.Summary = "設定値は「" + pref1.Entry + "」です。\n" + GetString(Resource.String.GameFormSummary);

            ListPreference pref1_2 = (ListPreference)FindPreference(GetString(Resource.String.DarkMode));
            pref1_2.Summary = "設定値は「" + pref1_2.Entry + "」です。\n" + GetString(Resource.String.DarkModeSummary);

            ListPreference pref2 = (ListPreference)FindPreference(GetString(Resource.String.MTStore));
            pref2.Summary = "設定値は「" + pref2.Entry + "」です。\n" + GetString(Resource.String.MTStoreSummary);

            ListPreference pref3 = (ListPreference)FindPreference(GetString(Resource.String.MatchRate));
            pref3.Summary = "設定値は「" + pref3.Entry + "」です。\n" + GetString(Resource.String.MatchRateSummary);

            ListPreference pref4 = (ListPreference)FindPreference(GetString(Resource.String.BallBookNextBasis));
            pref4.Summary = "設定値は「" + pref4.Entry + "」です。\n" + GetString(Resource.String.BallBookNextBasisSummary);

            ListPreference pref5 = (ListPreference)FindPreference(GetString(Resource.String.LogScale));
            // The key is LogScale while the help text comes from LogAxisSummary. The change
            // handler pairs them the same way, so both places must be edited together.
            pref5.Summary = "設定値は「" + pref5.Entry + "」です。\n" + GetString(Resource.String.LogAxisSummary);

            ListPreference pref6 = (ListPreference)FindPreference(GetString(Resource.String.AccessSegment));
            pref6.Summary = "設定値は「" + pref6.Entry + "」です。\n" + GetString(Resource.String.AccessSegmentSummary);

            SeekBarPreference pref10 = (SeekBarPreference)FindPreference(GetString(Resource.String.CellSize));
            // A seek bar has no entry label, so its integer Value is shown instead; a value of 5
            // gives 「5」.
            pref10.Summary = "設定値は「" + pref10.Value.ToString() + "」です。\n" + GetString(Resource.String.CellSizeSummary);

        }

        public override void OnResume()
        {
            // Change callbacks reach this fragment only between this registration and the removal
            // in OnPause.
            base.OnResume();
            //リスナーの登録
            PreferenceManager.SharedPreferences.RegisterOnSharedPreferenceChangeListener(this);   
        }

        public override void OnPause()
        {
            base.OnPause();
            //リスナーの解除
            PreferenceManager.SharedPreferences.UnregisterOnSharedPreferenceChangeListener(this);
        }


        //コールバック
        public void OnSharedPreferenceChanged(ISharedPreferences sharedPreferences, string key)
        { 
            // Each block re-reads the preference by key, so Entry or Value already reflects the
            // newly stored choice when the summary is rebuilt.
            if (key.Equals(GetString(Resource.String.GameForm)))
            {
                //設定値をサマリーに反映
                ListPreference pref = (ListPreference)FindPreference(key);
                pref.Summary = "設定値は「" + pref.Entry + "」です。\n" + GetString(Resource.String.GameFormSummary);


                //推奨策モード・ビッグ・レギュラーを変えたら、再起動して配色を変える
                Activity.Finish();
                StartActivity(new Intent(Activity, typeof(MainActivity)));

                int opp_Int = 0;
                // Value is the stored string of the chosen entry; for example, "2" selects
                // Theme_ING. Any value other than "0" to "3" falls to Theme_ReG.
                switch (pref.Value)
                {
                    case "0":
                        opp_Int = Resource.Style.Theme_OPPDeep;
                        break;
                    case "1":
                        opp_Int = Resource.Style.Theme_OPPPale;
                        break;
                    case "2":
                        opp_Int = Resource.Style.Theme_ING;
                        break;
                    case "3":
                        opp_Int = Resource.Style.Theme_BIG;
                        break;
                    default:
                        opp_Int = Resource.Style.Theme_ReG;
                        break;
                }
                Activity.SetTheme(opp_Int);
                // This runs on every game-form change. It ends the billing connection shared
                // through ViewModelMain and then clears the field, so the next code that reads it
                // sees null.
                ViewModelMain.mBillingSupport.EndConnection();
                ViewModelMain.mBillingSupport = null;
                // Recreate rebuilds the activity so that the theme set just above is applied to
                // its views.
                Activity.Recreate();
            }
            
            if (key.Equals(GetString(Resource.String.DarkMode)))
            {
                //設定値をサマリーに反映
                ListPreference pref = (ListPreference)FindPreference(key);
                pref.Summary = "設定値は「" + pref.Entry + "」です。\n" + GetString(Resource.String.DarkModeSummary);

            }
            if (key.Equals(GetString(Resource.String.MTStore)))
            {
                //設定値をサマリーに反映
                ListPreference pref = (ListPreference)FindPreference(key);
                pref.Summary = "設定値は「" + pref.Entry + "」です。\n" + GetString(Resource.String.MTStoreSummary);
            }
            if (key.Equals(GetString(Resource.String.MatchRate)))
            {
                //設定値をサマリーに反映
                ListPreference pref = (ListPreference)FindPreference(key);
                pref.Summary = "設定値は「" + pref.Entry + "」です。\n" + GetString(Resource.String.MatchRateSummary);
            }
            if (key.Equals(GetString(Resource.String.BallBookNextBasis)))
            {
                //設定値をサマリーに反映
                ListPreference pref = (ListPreference)FindPreference(key);
                pref.Summary = "設定値は「" + pref.Entry + "」です。\n" + GetString(Resource.String.BallBookNextBasisSummary);


            }
            if (key.Equals(GetString(Resource.String.LogScale)))
            {
                //設定値をサマリーに反映
                ListPreference pref = (ListPreference)FindPreference(key);
                pref.Summary = "設定値は「" + pref.Entry + "」です。\n" + GetString(Resource.String.LogAxisSummary);


            }
            if (key.Equals(GetString(Resource.String.AccessSegment)))
            {
                //設定値をサマリーに反映
                ListPreference pref = (ListPreference)FindPreference(key);
                pref.Summary = "設定値は「" + pref.Entry + "」です。\n" + GetString(Resource.String.AccessSegmentSummary);


            }
            if (key.Equals(GetString(Resource.String.CellSize)))
            {
                //設定値をサマリーに反映
                SeekBarPreference pref = (SeekBarPreference)FindPreference(key);
                // The same format as in OnCreatePreferences is used, so a value changed by
                // dragging shows at once.
                pref.Summary = "設定値は「" + pref.Value.ToString() + "」です。\n" + GetString(Resource.String.CellSizeSummary);

            }
        }
    }
}
