// Stand-in for AndroidX.Preference and AndroidX.RecyclerView: a preference screen parsed from the app's res/xml
// (list and seek-bar preferences kept in the default shared preferences), and a recycler view that binds every item.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using Android.OS;
using Android.Views;
using StandIn;

namespace AndroidX.Preference
{
    public class PreferenceManager : Java.Lang.Object
    {
        public static ISharedPreferences GetDefaultSharedPreferences(Context context) => SharedPreferencesFile.Get(Phone.PackageName + "_preferences");
        public ISharedPreferences SharedPreferences => SharedPreferencesFile.Get(Phone.PackageName + "_preferences");
    }

    public class Preference : Java.Lang.Object
    {
        public string Key { get; internal set; }
        public string Title { get; set; }
        public string Summary { get; set; }
        internal string DefaultValue;
        internal ISharedPreferences Store => SharedPreferencesFile.Get(Phone.PackageName + "_preferences");
        internal virtual void Persist(string value) { }
        internal virtual void PersistDefault() { }
    }

    public class ListPreference : Preference
    {
        public string[] Entries { get; internal set; } = new string[0];
        public string[] EntryValues { get; internal set; } = new string[0];
        public string Value { get => Store.GetString(Key, null); set => Store.Edit().PutString(Key, value).Commit(); }
        public string Entry { get { int i = Array.IndexOf(EntryValues, Value); return i < 0 ? null : Entries[i]; } }
        internal override void Persist(string value)
        {
            if (!EntryValues.Contains(value)) throw new ArgumentException("not one of " + string.Join(", ", EntryValues));
            Value = value;
        }
        internal override void PersistDefault() { if (DefaultValue != null && !Store.Contains(Key)) Store.Edit().PutString(Key, DefaultValue).Commit(); }
    }

    public class SeekBarPreference : Preference
    {
        public int Min { get; set; }
        public int Max { get; set; } = 100;
        public int Value { get => Store.GetInt(Key, 0); set => Store.Edit().PutInt(Key, Math.Clamp(value, Min, Max)).Commit(); }
        internal override void Persist(string value) => Value = int.Parse(value);
        internal override void PersistDefault() { if (!Store.Contains(Key)) Store.Edit().PutInt(Key, int.Parse(DefaultValue ?? "0")).Commit(); }
    }

    /// <summary>One row of the preference screen as the phone shows it: the title and summary; `set KEY VALUE` changes it.</summary>
    public class PreferenceRow : global::Android.Widget.TextView
    {
        public PreferenceRow(Context context, Preference preference) : base(context) { Preference = preference; }
        public Preference Preference { get; }
        public void UserChange(string value) => Preference.Persist(value);
    }

    public abstract class PreferenceFragmentCompat : AndroidX.Fragment.App.Fragment
    {
        private readonly List<Preference> preferences = new List<Preference>();
        public PreferenceManager PreferenceManager { get; } = new PreferenceManager();

        public abstract void OnCreatePreferences(Bundle savedInstanceState, string rootKey);

        public override void OnCreate(Bundle savedInstanceState) => OnCreatePreferences(savedInstanceState, null);

        public override global::Android.Views.View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var list = new global::Android.Widget.LinearLayout(Activity);
            foreach (var p in preferences) list.AddView(new PreferenceRow(Activity, p));
            return list;
        }

        /// <summary>
        /// The key argument is ignored, so the whole file is read. On Android a root key picks the
        /// sub-screen to show.
        /// </summary>
        public void SetPreferencesFromResource(int preferencesResId, string key)
        {
            var doc = XDocument.Load(ResourceTable.Path_("xml", preferencesResId));
            foreach (var e in doc.Descendants())
            {
                var a = new XmlAttributes(e);
                // Only list and seek-bar preferences are built. Any other element, such as a
                // switch or a category, is skipped here, while Android inflates every preference
                // type.
                Preference p = e.Name.LocalName switch
                {
                    "ListPreference" => new ListPreference
                    {
                        Entries = ArrayOf(a.GetAttributeValue("entries")),
                        EntryValues = ArrayOf(a.GetAttributeValue("entryValues")),
                    },
                    "SeekBarPreference" => new SeekBarPreference
                    {
                        Min = int.Parse(a.GetAttributeValue("min") ?? "0"),
                        Max = int.Parse(a.GetAttributeValue("max") ?? "100"),
                    },
                    _ => null,
                };
                if (p == null) continue;
                p.Key = ResourceTable.ResolveText(a.GetAttributeValue("key"));
                p.Title = ResourceTable.ResolveText(a.GetAttributeValue("title"));
                p.Summary = ResourceTable.ResolveText(a.GetAttributeValue("summary"));
                p.DefaultValue = ResourceTable.ResolveText(a.GetAttributeValue("defaultValue"));
                p.PersistDefault();
                preferences.Add(p);
            }
        }

        private static string[] ArrayOf(string reference) =>
            reference != null && ResourceTable.Arrays.TryGetValue(reference.Substring(reference.IndexOf('/') + 1), out var items) ? items : new string[0];

        public Preference FindPreference(string key) => preferences.FirstOrDefault(p => p.Key == key);
    }
}

namespace AndroidX.RecyclerView.Widget
{
    public class RecyclerView : global::Android.Views.ViewGroup
    {
        public RecyclerView(Context context, global::Android.Util.IAttributeSet attrs) : base(context, attrs) { }
        public LayoutManager Layout { get; private set; }

        public void SetLayoutManager(LayoutManager layout) { Layout = layout; }
        public bool HasFixedSize { get; set; }

        /// <summary>Creates and binds a holder for every item (the stand-in screen is tall enough for all).</summary>
        public void SetAdapter(Adapter adapter)
        {
            RemoveAllViews();
            if (adapter == null) return;
            for (int i = 0; i < adapter.ItemCount; i++)
            {
                // View type 0 is passed for each item. Android passes the adapter's item view
                // type, creates holders only for visible positions and reuses them.
                var holder = adapter.OnCreateViewHolder(this, 0);
                adapter.OnBindViewHolder(holder, i);
                AddView(holder.ItemView);
            }
        }

        public abstract class Adapter : Java.Lang.Object
        {
            public abstract int ItemCount { get; }
            public abstract void OnBindViewHolder(ViewHolder holder, int position);
            public abstract ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType);
        }

        public abstract class ViewHolder : Java.Lang.Object
        {
            protected ViewHolder(global::Android.Views.View itemView) { ItemView = itemView; }
            public global::Android.Views.View ItemView { get; }
        }

        public abstract class LayoutManager : Java.Lang.Object { }
    }

    public class LinearLayoutManager : RecyclerView.LayoutManager
    {
        public LinearLayoutManager(Context context) { }
    }
}
