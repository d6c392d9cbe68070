// The stand-in phone's resource table: the app's generated resource constants, matched with its res/ files
// (layouts, values, xml), and the views built from the layout XML.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Content;
using Android.Views;

namespace StandIn
{
    public static class ResourceTable
    {
        public static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";
        public static readonly XNamespace AppNs = "http://schemas.android.com/apk/res-auto";
        private static readonly Dictionary<int, (string Kind, string Name)> byId = new Dictionary<int, (string, string)>();
        private static readonly Dictionary<(string, string), int> byName = new Dictionary<(string, string), int>();
        public static readonly Dictionary<string, string> Strings = new Dictionary<string, string>();
        public static readonly Dictionary<string, string[]> Arrays = new Dictionary<string, string[]>();
        public static string ResDir { get; private set; }

        public static void Load(Assembly app, string appDir)
        {
            ResDir = Path.Combine(appDir, "Resources");
            var constants = app.GetType("_Microsoft.Android.Resource.Designer.ResourceConstant");
            foreach (var nested in constants?.GetNestedTypes() ?? Type.EmptyTypes)
            {
                string kind = nested.Name.ToLowerInvariant();
                foreach (var f in nested.GetFields(BindingFlags.Public | BindingFlags.Static))
                {
                    int id = (int)f.GetValue(null);
                    byId[id] = (kind, f.Name);
                    byName[(kind, f.Name)] = id;
                }
            }
            var values = Path.Combine(ResDir, "values");
            if (!Directory.Exists(values)) return;
            foreach (var file in Directory.GetFiles(values, "*.xml"))
            {
                foreach (var e in XDocument.Load(file).Root.Elements())
                {
                    string name = (string)e.Attribute("name");
                    if (e.Name.LocalName == "string") Strings[name] = Unescape(e.Value);
                    else if (e.Name.LocalName.EndsWith("array")) Arrays[name] = e.Elements("item").Select(i => Unescape(i.Value)).ToArray();
                }
            }
        }

        private static string Unescape(string s) => s.Replace("\\n", "\n").Replace("\\'", "'").Replace("\\\"", "\"");

        public static string NameOf(int id) => byId.TryGetValue(id, out var n) ? n.Name : null;

        public static int IdOf(string kind, string name) => byName.TryGetValue((kind, name.Replace('.', '_')), out int id) ? id : 0;

        /// <summary>Resolves "@string/x", "@id/x" or "@+id/x"; other text stays as it is.</summary>
        public static string ResolveText(string value)
        {
            if (value != null && value.StartsWith("@string/")) return Strings.TryGetValue(value.Substring(8), out var s) ? s : value;
            return value;
        }

        public static int ResolveId(string value)
        {
            if (value == null) return -1;
            int slash = value.IndexOf('/');
            string kind = value.StartsWith("@+id") || value.StartsWith("@id") ? "id" : value.Substring(1, slash - 1);
            return IdOf(kind, value.Substring(slash + 1));
        }

        public static string Path_(string kind, int id, string ext = ".xml")
        {
            var name = NameOf(id) ?? throw new Android.Content.Res.Resources.NotFoundException("#0x" + id.ToString("x"));
            return Path.Combine(ResDir, kind, name + ext);
        }
    }

    /// <summary>An attribute set over one element of a layout or preference XML.</summary>
    public sealed class XmlAttributes : Java.Lang.Object, Android.Util.IAttributeSet
    {
        public XElement Element { get; }
        public XmlAttributes(XElement element) { Element = element; }
        public string GetAttributeValue(string name) =>
            (string)Element.Attribute(ResourceTable.AndroidNs + name) ?? (string)Element.Attribute(ResourceTable.AppNs + name) ?? (string)Element.Attribute(name);
    }

    /// <summary>What View's XML constructor reads: id, text, visibility, enabled, checked, checkable.</summary>
    public static class ViewAttributes
    {
        public static void Apply(View view, Android.Util.IAttributeSet attrs)
        {
            if (attrs == null) return;
            var id = attrs.GetAttributeValue("id");
            if (id != null) view.Id = ResourceTable.ResolveId(id);
            var visibility = attrs.GetAttributeValue("visibility");
            if (visibility == "invisible") view.Visibility = ViewStates.Invisible;
            else if (visibility == "gone") view.Visibility = ViewStates.Gone;
            if (attrs.GetAttributeValue("enabled") == "false") view.Enabled = false;
            if (view is Android.Widget.TextView tv && attrs.GetAttributeValue("text") is string text) tv.Text = ResourceTable.ResolveText(text);
        }
    }

    /// <summary>Builds a view tree from a layout: each tag becomes its class, found by reflection, made with its
    /// (Context, IAttributeSet) constructor, as Android's inflater does.</summary>
    public static class LayoutXml
    {
        private static readonly Dictionary<string, Type> typeCache = new Dictionary<string, Type>();

        public static View Inflate(Context context, int layoutId)
        {
            var doc = XDocument.Load(ResourceTable.Path_("layout", layoutId));
            var root = Build(context, doc.Root);
            root.LayoutName = ResourceTable.NameOf(layoutId);
            return root;
        }

        private static View Build(Context context, XElement e)
        {
            var attrs = new XmlAttributes(e);
            var type = TypeOf(e.Name.LocalName == "view" ? (string)e.Attribute("class") : e.Name.LocalName);
            var view = (View)Activator.CreateInstance(type, context, attrs);
            if (view is ViewGroup group)
            {
                foreach (var child in e.Elements()) group.AddView(Build(context, child));
            }
            if (view is Android.Widget.CompoundButton cb && attrs.GetAttributeValue("checked") == "true") cb.Checked = true;
            Inflated?.Invoke(view, attrs);
            return view;
        }

        /// <summary>Lets a widget family read its own attributes after its children are built (menus, toggle groups).</summary>
        public static event Action<View, XmlAttributes> Inflated;

        /// <summary>A plain tag is an Android.Widget or Android.Views class; a dotted one is matched by its class name and
        /// its Java package, which the binding's namespace spells with capitals (com.google.x.y → Google.X.Y).</summary>
        private static Type TypeOf(string tag)
        {
            lock (typeCache)
            {
                if (typeCache.TryGetValue(tag, out var t)) return t;
                int dot = tag.LastIndexOf('.');
                string cls = tag.Substring(dot + 1);
                string package = dot < 0 ? null : tag.Substring(0, dot).ToLowerInvariant();
                if (package != null && package.StartsWith("com.")) package = package.Substring(4);
                t = AppDomain.CurrentDomain.GetAssemblies().SelectMany(SafeTypes)
                        .Where(x => x.Name == cls && typeof(View).IsAssignableFrom(x))
                        .FirstOrDefault(x => package == null
                            ? x.Namespace == "Android.Widget" || x.Namespace == "Android.Views"
                            : (x.Namespace ?? "").Replace(".", "").ToLowerInvariant() == package.Replace(".", ""))
                    ?? throw new InvalidOperationException("Binary XML: error inflating class " + tag);
                return typeCache[tag] = t;
            }
        }

        private static IEnumerable<Type> SafeTypes(Assembly a)
        {
            try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(x => x != null); }
        }
    }

    /// <summary>One shared-preferences file in the phone's data folder (shared_prefs/NAME.xml, Android's format).</summary>
    public sealed class SharedPreferencesFile : Java.Lang.Object, ISharedPreferences
    {
        private static readonly Dictionary<string, SharedPreferencesFile> open = new Dictionary<string, SharedPreferencesFile>();
        private readonly string path;
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();
        private readonly List<ISharedPreferencesOnSharedPreferenceChangeListener> listeners = new List<ISharedPreferencesOnSharedPreferenceChangeListener>();

        public static SharedPreferencesFile Get(string name)
        {
            lock (open)
            {
                string path = System.IO.Path.Combine(Phone.DataDir, "shared_prefs", name + ".xml");
                if (!open.TryGetValue(path, out var f)) open[path] = f = new SharedPreferencesFile(path);
                return f;
            }
        }

        /// <summary>Forgets the files read so far (a new process reads them again).</summary>
        public static void Reset() { lock (open) open.Clear(); }

        private SharedPreferencesFile(string path)
        {
            this.path = path;
            if (!File.Exists(path)) return;
            foreach (var e in XDocument.Load(path).Root.Elements())
            {
                string key = (string)e.Attribute("name");
                string v = (string)e.Attribute("value");
                values[key] = e.Name.LocalName switch
                {
                    "string" => e.Value,
                    "int" => int.Parse(v),
                    "long" => long.Parse(v),
                    "boolean" => bool.Parse(v),
                    _ => v,
                };
            }
        }

        private T Read<T>(string key, T defValue)
        {
            lock (values)
            {
                if (!values.TryGetValue(key, out var v)) return defValue;
                if (v is T t) return t;
                throw new InvalidCastException(v.GetType().Name + " cannot be cast to " + typeof(T).Name);
            }
        }

        public string GetString(string key, string defValue) => Read(key, defValue);
        public int GetInt(string key, int defValue) => Read(key, defValue);
        public bool GetBoolean(string key, bool defValue) => Read(key, defValue);
        public bool Contains(string key) { lock (values) return values.ContainsKey(key); }
        public ISharedPreferencesEditor Edit() => new Editor(this);
        public void RegisterOnSharedPreferenceChangeListener(ISharedPreferencesOnSharedPreferenceChangeListener listener) { lock (listeners) listeners.Add(listener); }
        public void UnregisterOnSharedPreferenceChangeListener(ISharedPreferencesOnSharedPreferenceChangeListener listener) { lock (listeners) listeners.Remove(listener); }

        private void Commit(Dictionary<string, object> changes)
        {
            lock (values)
            {
                foreach (var c in changes) { if (c.Value == null) values.Remove(c.Key); else values[c.Key] = c.Value; }
                Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path));
                var root = new XElement("map", values.Select(kv => kv.Value switch
                {
                    string s => new XElement("string", new XAttribute("name", kv.Key), s),
                    bool b => new XElement("boolean", new XAttribute("name", kv.Key), new XAttribute("value", b ? "true" : "false")),
                    int i => new XElement("int", new XAttribute("name", kv.Key), new XAttribute("value", i)),
                    long l => new XElement("long", new XAttribute("name", kv.Key), new XAttribute("value", l)),
                    _ => null,
                }));
                new XDocument(root).Save(path);
            }
            ISharedPreferencesOnSharedPreferenceChangeListener[] ls;
            lock (listeners) ls = listeners.ToArray();
            foreach (var key in changes.Keys)
                foreach (var l in ls)
                    if (Phone.IsLooperThread) l.OnSharedPreferenceChanged(this, key); else Phone.Post(() => l.OnSharedPreferenceChanged(this, key));
        }

        private sealed class Editor : Java.Lang.Object, ISharedPreferencesEditor
        {
            private readonly SharedPreferencesFile file;
            private readonly Dictionary<string, object> changes = new Dictionary<string, object>();
            public Editor(SharedPreferencesFile file) { this.file = file; }
            public ISharedPreferencesEditor PutString(string key, string value) { changes[key] = value; return this; }
            public ISharedPreferencesEditor PutInt(string key, int value) { changes[key] = value; return this; }
            public ISharedPreferencesEditor PutBoolean(string key, bool value) { changes[key] = value; return this; }
            public bool Commit() { file.Commit(changes); return true; }
        }
    }
}
