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
            ListPreference prefGameForm = (ListPreference)FindPreference(GetString(Resource.String.GameForm));
            // The summary is the quoted entry label, a newline, then the option's help string.
            // Entry is the visible label of the chosen value, not the stored value.
            prefGameForm.Summary = "設定値は「" + prefGameForm.Entry + "」です。\n" + GetString(Resource.String.GameFormSummary);

            ListPreference prefDarkMode = (ListPreference)FindPreference(GetString(Resource.String.DarkMode));
            prefDarkMode.Summary = "設定値は「" + prefDarkMode.Entry + "」です。\n" + GetString(Resource.String.DarkModeSummary);

            ListPreference prefMTStore = (ListPreference)FindPreference(GetString(Resource.String.MTStore));
            prefMTStore.Summary = "設定値は「" + prefMTStore.Entry + "」です。\n" + GetString(Resource.String.MTStoreSummary);

            ListPreference prefMatchRate = (ListPreference)FindPreference(GetString(Resource.String.MatchRate));
            prefMatchRate.Summary = "設定値は「" + prefMatchRate.Entry + "」です。\n" + GetString(Resource.String.MatchRateSummary);

            ListPreference prefBallBookNextBasis = (ListPreference)FindPreference(GetString(Resource.String.BallBookNextBasis));
            prefBallBookNextBasis.Summary = "設定値は「" + prefBallBookNextBasis.Entry + "」です。\n" + GetString(Resource.String.BallBookNextBasisSummary);

            ListPreference prefLogScale = (ListPreference)FindPreference(GetString(Resource.String.LogScale));
            // The key is LogScale while the help text comes from LogAxisSummary. The change
            // handler pairs them the same way, so both places must be edited together.
            prefLogScale.Summary = "設定値は「" + prefLogScale.Entry + "」です。\n" + GetString(Resource.String.LogAxisSummary);

            ListPreference prefAccessSegment = (ListPreference)FindPreference(GetString(Resource.String.AccessSegment));
            prefAccessSegment.Summary = "設定値は「" + prefAccessSegment.Entry + "」です。\n" + GetString(Resource.String.AccessSegmentSummary);

            SeekBarPreference prefCellSize = (SeekBarPreference)FindPreference(GetString(Resource.String.CellSize));
            // A seek bar has no entry label, so its integer Value is shown instead; a value of 5
            // gives 「5」.
            prefCellSize.Summary = "設定値は「" + prefCellSize.Value.ToString() + "」です。\n" + GetString(Resource.String.CellSizeSummary);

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

                int intTheme = 0;
                // Value is the stored string of the chosen entry; for example, "2" selects
                // Theme_ING. Any value other than "0" to "3" falls to Theme_ReG.
                switch (pref.Value)
                {
                    case "0":
                        intTheme = Resource.Style.Theme_OPPDeep;
                        break;
                    case "1":
                        intTheme = Resource.Style.Theme_OPPPale;
                        break;
                    case "2":
                        intTheme = Resource.Style.Theme_ING;
                        break;
                    case "3":
                        intTheme = Resource.Style.Theme_BIG;
                        break;
                    default:
                        intTheme = Resource.Style.Theme_ReG;
                        break;
                }
                Activity.SetTheme(intTheme);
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
