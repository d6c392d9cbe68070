// The stand-in phone's touch screen: the typed commands (README lists them) that a user gives, run on the looper.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using Android.App;
using Android.Views;
using Android.Widget;

namespace StandIn
{
    public static partial class Phone
    {
        /// <summary>Runs one typed command; false for `quit`.</summary>
        public static bool Execute(string line)
        {
            var words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0 || words[0].StartsWith("#")) return true;
            string arg = words.Length > 1 ? words[1] : null;
            switch (words[0])
            {
                case "quit": return false;
                case "show": Idle(); Print(Show()); break;
                // A tap on a disabled view is an error here, while on a phone the touch would only
                // do nothing.
                case "tap": Run(() => { var v = Find(arg); if (!v.Enabled) throw new InvalidOperationException(arg + " is disabled"); v.PerformClick(); }); break;
                case "longtap": Run(() => Find(arg).PerformLongClick()); break;
                case "touch": Touch(arg, words.Skip(2).Select(float.Parse).ToArray()); break;
                case "set": Run(() => Set(arg, string.Join(" ", words.Skip(2)))); break;
                case "nav": Run(() => Find<Google.Android.Material.Navigation.NavigationBarView>(null).Select(IdOf(arg))); break;
                case "dialog": Run(() => PressDialog(arg)); break;
                case "answer": Answer(arg == "allow"); break;
                case "screen": Run(() => SetScreen(Png.Load(arg))); break;
                case "accessibility": SetAccessibility(arg == "on"); break;
                case "wait": Wait(int.Parse(arg)); break;
                case "back": Run(Back); break;
                case "launch": Launch(App.GetTypes().First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true)); break;
                default: throw new ArgumentException("unknown command: " + words[0]);
            }
            Idle();
            return true;
        }

        /// <summary>Runs typed commands from a reader until `quit` or its end; a failing command prints its error.</summary>
        public static void RunCommands(System.IO.TextReader input)
        {
            string line;
            while ((line = input.ReadLine()) != null)
            {
                try { if (!Execute(line)) break; }
                catch (Exception e) { Print("error: " + e.Message); }
            }
        }

        private static int IdOf(string name) => ResourceTable.IdOf("id", name) is int id && id != 0 ? id : throw new ArgumentException("no id " + name);

        /// <summary>The roots that take touches, topmost first: overlay windows, then dialogs, then the top activity.</summary>
        private static IEnumerable<View> TouchRoots()
        {
            foreach (var w in Enumerable.Reverse(Windows).Where(w => !w.Params.Flags.HasFlag(WindowManagerFlags.NotTouchable))) yield return w.Root;
            foreach (var d in Enumerable.Reverse(Dialogs)) if (d.ContentView != null) yield return d.ContentView;
            if (TopActivity?.ContentView != null) yield return TopActivity.ContentView;
        }

        /// <summary>The shown view with that id (`LAYOUT/ID` picks a window, `ID:N` the Nth shown); an invisible or gone one takes no touch.</summary>
        public static View Find(string spec)
        {
            string layout = null, name = spec;
            int nth = 1;
            if (name.Contains(':')) { nth = int.Parse(name.Substring(name.IndexOf(':') + 1)); name = name.Remove(name.IndexOf(':')); }
            if (name.Contains('/')) { layout = name.Substring(0, name.IndexOf('/')); name = name.Substring(name.IndexOf('/') + 1); }
            int id = IdOf(name);
            var roots = TouchRoots().Where(r => layout == null || r.LayoutName == layout).ToList();
            var found = roots.SelectMany(Descendants).Where(v => v.Id == id).ToList();
            // Views under a dialog or overlay window are still found, since matching goes by id
            // and visibility and not by what lies on top; a real touch lands on the topmost view
            // at that point.
            var shown = found.Where(v => v.IsShown).ElementAtOrDefault(nth - 1);
            if (shown != null) return shown;
            throw new InvalidOperationException(found.Count > 0 ? spec + " is not shown" : "no view " + spec + " on the screen");
        }

        private static T Find<T>(string unused) where T : View =>
            TouchRoots().SelectMany(Descendants).OfType<T>().FirstOrDefault() ?? throw new InvalidOperationException("no " + typeof(T).Name + " on the screen");

        private static IEnumerable<View> Descendants(View v) => new[] { v }.Concat(v.Children.SelectMany(Descendants));

        private static void Touch(string spec, float[] xy)
        {
            Run(() =>
            {
                var v = Find(spec);
                for (int i = 0; i + 1 < xy.Length; i += 2)
                {
                    // The events go straight to the found view, not down from its window's root
                    // through its parents as on Android. With one x y pair only a Down is sent and
                    // no Up follows, which a real screen never does; three pairs give Down, Move,
                    // Up.
                    var action = i == 0 ? MotionEventActions.Down : i + 2 >= xy.Length ? MotionEventActions.Up : MotionEventActions.Move;
                    v.DispatchTouch(new MotionEvent(action, xy[i], xy[i + 1], xy[i], xy[i + 1]));
                }
            });
        }

        private static void Set(string spec, string value)
        {
            var row = TouchRoots().SelectMany(Descendants).OfType<AndroidX.Preference.PreferenceRow>().FirstOrDefault(r => r.Preference.Key == spec);
            if (row != null) { row.UserChange(value); return; }
            switch (Find(spec))
            {
                case NumberPicker p: p.UserSetValue(int.Parse(value)); break;
                case TextView t: t.Text = value; break;
                default: throw new InvalidOperationException(spec + " takes no value");
            }
        }

        private static void PressDialog(string which)
        {
            var d = Dialogs.OfType<AndroidX.AppCompat.App.AlertDialog>().LastOrDefault() ?? throw new InvalidOperationException("no dialog is open");
            d.Press(which switch { "positive" => -1, "negative" => -2, "neutral" => -3, _ => throw new ArgumentException(which) });
        }

        private static void Back()
        {
            var d = Dialogs.LastOrDefault();
            if (d != null) { if (!(d is AndroidX.AppCompat.App.AlertDialog a) || a.Cancelable) d.Dismiss(); return; }
            TopActivity?.Finish();
        }

        /// <summary>The top screen, any dialog and every overlay window as indented view trees, then what happened since the last show.</summary>
        public static string Show()
        {
            return Run(() =>
            {
                var sb = new StringBuilder();
                var top = TopActivity;
                sb.AppendLine(top == null ? "(no activity)" : "activity " + top.GetType().Name + " theme=" + (ResourceTable.NameOf(top.ThemeResId) ?? "-"));
                if (top?.ContentView != null) Tree(sb, top.ContentView, 1);
                foreach (var d in Dialogs)
                {
                    sb.AppendLine("dialog");
                    if (d is AndroidX.AppCompat.App.AlertDialog a)
                    {
                        sb.AppendLine("  title: " + a.Title);
                        sb.AppendLine("  message: " + a.Message?.Replace("\n", "\\n"));
                        foreach (var b in a.Buttons) sb.AppendLine("  button " + (b.Key == -1 ? "positive" : b.Key == -2 ? "negative" : "neutral") + ": " + b.Value.Text);
                    }
                    if (d.ContentView != null) Tree(sb, d.ContentView, 1);
                }
                foreach (var w in Windows)
                {
                    sb.AppendLine("window " + w.Root.LayoutName + " at " + w.Params.X + "," + w.Params.Y + " size " + w.Root.Width + "x" + w.Root.Height);
                    Tree(sb, w.Root, 1);
                }
                foreach (var s in Services.Values) sb.AppendLine("service " + s.GetType().Name + " running");
                foreach (var r in TakeRecord()) sb.AppendLine(r);
                return sb.ToString().TrimEnd();
            });
        }

        private static void Tree(StringBuilder sb, View v, int depth)
        {
            sb.Append(new string(' ', depth * 2)).Append(v.GetType().Name);
            if (v.Id != -1 && ResourceTable.NameOf(v.Id) is string name) sb.Append(" #").Append(name);
            if (v is AndroidX.Preference.PreferenceRow row) sb.Append(" [").Append(row.Preference.Key).Append("] ").Append(row.Preference.Title).Append(": ").Append(row.Preference.Summary?.Replace("\n", " / "));
            else if (v is TextView t && !string.IsNullOrEmpty(t.Text)) sb.Append(" \"").Append(t.Text.Replace("\n", "\\n")).Append('"');
            if (v.Visibility != ViewStates.Visible) sb.Append(" ").Append(v.Visibility.ToString().ToLowerInvariant());
            if (!v.Enabled) sb.Append(" disabled");
            if (v is CompoundButton c && c.Checked) sb.Append(" checked");
            if (v is NumberPicker p) sb.Append(" value=").Append(p.DisplayedValues != null && p.Value - p.MinValue < p.DisplayedValues.Length && p.Value >= p.MinValue ? p.DisplayedValues[p.Value - p.MinValue] : p.Value.ToString());
            if (v is Google.Android.Material.Navigation.NavigationBarView n) sb.Append(" selected=").Append(ResourceTable.NameOf(n.SelectedItemId));
            sb.AppendLine();
            if (v.LastDrawing != null) foreach (var op in v.LastDrawing.Operations) sb.Append(new string(' ', depth * 2 + 2)).Append("draw ").AppendLine(op);
            foreach (var child in v.Children) Tree(sb, child, depth + 1);
        }
    }
}
