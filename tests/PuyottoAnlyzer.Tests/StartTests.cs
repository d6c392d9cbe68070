/*
 * Tests launch MainActivity, switch pages with bottom-navigation commands, and inspect the
 * rendered screen text, the fragment manager, the activity list and the default shared
 * preferences. A preference written before Launch decides the theme. Settings are changed with
 * "set" commands and checked both on screen and in the stored value.
 */
using Android.App;
using Android.Content;
using AndroidX.Preference;
using StandIn;
using Xunit;

namespace PuyottoAnlyzer.Tests
{
    /// <summary>MainActivity as the phone launches it, the bottom navigation, the info and settings pages.</summary>
    public class StartTests : PhoneTest
    {
        private static ISharedPreferences DefaultPrefs => PreferenceManager.GetDefaultSharedPreferences(Application.Context);

        [Fact]
        public void LaunchTakesTheThemeFromTheColourSettingAndShowsTheHomePage()
        {
            // Colour value "0" must give MyMainTheme_2, while "1" at the end of the class gives
            // MyMainTheme_1.
            DefaultPrefs.Edit().PutString("pref_key_color", "0").Commit();

            var activity = Launch();

            Assert.Equal(Resource.Style.MyMainTheme_2, activity.ThemeResId);
            var screen = Screen();
            Assert.Contains("MaterialButton #buttonStart", screen);
            // The deeper indentation on the next line checks that the AdView is a child of
            // frameBunnerAd.
            Assert.Contains("FrameLayout #frameBunnerAd\n        AdView", screen);
            Assert.Contains("selected=item1", screen);
            Assert.NotNull(ViewModelMain.mRewardedAd);
        }

        [Fact]
        public void EachNavigationItemReplacesThePage()
        {
            var activity = Launch();
            var pages = new Dictionary<string, Type>
            {
                ["item2"] = typeof(Fragment_Info), ["item3"] = typeof(Fragment_Settings),
                ["item4"] = typeof(Fragment_Shopping), ["item1"] = typeof(Fragment_Home),
            };

            // item1 comes last, so the loop ends on the home page that the final single-fragment
            // check inspects.
            foreach (var (item, page) in pages)
            {
                Do("nav " + item);
                // Only fragments whose view sits directly in the main container count, so nested
                // fragments do not.
                var shown = Phone.Run(() => activity.SupportFragmentManager.Fragments.Where(f => f.View?.Parent?.Id == Resource.Id.main_fragment_container).ToList());
                Assert.IsType(page, Assert.Single(shown));
            }
            // The settings page's list went with that page.
            Assert.Single(Phone.Run(() => activity.SupportFragmentManager.Fragments.ToList()));
        }

        [Fact]
        public void InfoPageShowsTheManifestVersion()
        {
            Launch();
            Do("nav item2");

            Assert.Contains("TextView #tvVersion \"Version 1.0\"", Screen());
        }

        [Fact]
        public void ChangingASettingRewritesOnlyItsSummary()
        {
            Launch();
            Do("nav item3");
            var before = Screen().Split('\n');

            Do("set NAZORI_SPEED 5");

            // Except keeps only lines absent before, so a single result means exactly one line
            // changed.
            var changed = Screen().Split('\n').Except(before).ToList();
            Assert.Contains("[NAZORI_SPEED] なぞり速度: 設定値は「5」です。", Assert.Single(changed));
            // Default 3 is returned if the key is missing, so this passes only if 5 was stored as
            // an int.
            Assert.Equal(5, DefaultPrefs.GetInt("NAZORI_SPEED", 3));
        }

        [Fact]
        public void ColourChangeLeavesOneNewMainActivityWithTheNewTheme()
        {
            var first = Launch();
            Do("nav item3");
            var billing = ViewModelMain.mBillingSupport;

            Do("set pref_key_color 1");

            // The theme change must recreate the activity. The old one is destroyed, and a new
            // billing helper is made.
            var now = Assert.Single(Phone.Activities);
            Assert.NotSame(first, now);
            Assert.True(first.IsDestroyed);
            Assert.Equal(Resource.Style.MyMainTheme_1, now.ThemeResId);
            Assert.NotSame(billing, ViewModelMain.mBillingSupport);
            Assert.Contains("selected=item1", Screen());
        }
    }
}
