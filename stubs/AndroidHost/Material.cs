// Stand-in for Google.Android.Material: buttons (checkable in a toggle group), toggle groups with one checked,
// chips (a user's tap toggles before Click), switches, text views, the bottom navigation with its menu from the
// layout, and the alert-dialog builder. Namespaces that src imports without using a type get an empty placeholder.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Views;
using Android.Widget;

namespace Google.Android.Material.Button
{
    public class MaterialButton : global::Android.Widget.CompoundButton
    {
        public MaterialButton(Context context, global::Android.Util.IAttributeSet attrs) : base(context, attrs)
        {
            Checkable = attrs?.GetAttributeValue("checkable") == "true";
        }

        public bool Checkable { get; set; }

        /// <summary>A plain button is not toggled by a tap; a checkable one is, unless its group needs one checked.</summary>
        public override void Toggle()
        {
            if (Parent is MaterialButtonToggleGroup group) { if (group.SelectionRequired && Checked) return; Checked = !Checked; }
            else if (Checkable) Checked = !Checked;
        }

        internal override void OnCheckedChanged(bool value)
        {
            if (Parent is MaterialButtonToggleGroup group) group.ChildChecked(this, value);
        }
    }

    public class MaterialButtonToggleGroup : global::Android.Widget.LinearLayout
    {
        public MaterialButtonToggleGroup(Context context, global::Android.Util.IAttributeSet attrs) : base(context, attrs)
        {
            SingleSelection = attrs?.GetAttributeValue("singleSelection") == "true";
            SelectionRequired = attrs?.GetAttributeValue("selectionRequired") == "true";
        }

        public bool SingleSelection { get; set; }
        public bool SelectionRequired { get; set; }
        public int CheckedButtonId { get; private set; } = -1;
        public event EventHandler<ButtonCheckedEventArgs> ButtonChecked;
        private bool propagating;

        public override void AddView(global::Android.Views.View child)
        {
            base.AddView(child);
            if (child is MaterialButton b && b.Checked) ChildChecked(b, true);
        }

        public void Check(int id) { if (FindViewById(id) is MaterialButton b) b.Checked = true; }

        internal void ChildChecked(MaterialButton button, bool isChecked)
        {
            if (propagating) return;
            if (isChecked && SingleSelection)
            {
                propagating = true;
                foreach (var other in Children.OfType<MaterialButton>())
                {
                    if (other != button && other.Checked) { other.Checked = false; ButtonChecked?.Invoke(this, new ButtonCheckedEventArgs(other.Id, false)); }
                }
                propagating = false;
            }
            // Set here whatever the selection mode; Material's getCheckedButtonId gives View.NO_ID
            // (-1) unless the group is in single selection mode.
            CheckedButtonId = isChecked ? button.Id : Children.OfType<MaterialButton>().FirstOrDefault(b => b.Checked)?.Id ?? -1;
            ButtonChecked?.Invoke(this, new ButtonCheckedEventArgs(button.Id, isChecked));
        }

        public class ButtonCheckedEventArgs : EventArgs
        {
            public ButtonCheckedEventArgs(int checkedId, bool isChecked) { CheckedId = checkedId; IsChecked = isChecked; }
            public int CheckedId { get; }
            public bool IsChecked { get; }
        }
    }
}

namespace Google.Android.Material.Chip
{
    public class Chip : global::Android.Widget.CompoundButton
    {
        public Chip(Context context, global::Android.Util.IAttributeSet attrs) : base(context, attrs) { }
    }
}

namespace Google.Android.Material.MaterialSwitch
{
    public class MaterialSwitch : global::Android.Widget.CompoundButton
    {
        public MaterialSwitch(Context context, global::Android.Util.IAttributeSet attrs) : base(context, attrs) { }
    }
}

namespace Google.Android.Material.TextView
{
    public class MaterialTextView : global::Android.Widget.TextView
    {
        public MaterialTextView(Context context, global::Android.Util.IAttributeSet attrs) : base(context, attrs) { }
    }
}

namespace Google.Android.Material.SwitchMaterial { public class SwitchMaterial { } }
namespace Google.Android.Material.TextField { public class TextInputLayout { } }
namespace Google.Android.Material.AppBar { public class AppBarLayout { } }
namespace Google.Android.Material.BottomSheet { public class BottomSheetDialog { } }
namespace Google.Android.Material.CircularReveal { public static class CircularRevealHelper { } }

namespace Google.Android.Material.Dialog
{
    /// <summary>
    /// Adds nothing to the AppCompat builder in this stub; Material's builder also applies its own
    /// theme overlay and background.
    /// </summary>
    public class MaterialAlertDialogBuilder : AndroidX.AppCompat.App.AlertDialog.Builder
    {
        public MaterialAlertDialogBuilder(Context context) : base(context) { }
    }
}

namespace Google.Android.Material.Navigation
{
    public class NavigationBarView : global::Android.Widget.FrameLayout
    {
        public NavigationBarView(Context context, global::Android.Util.IAttributeSet attrs) : base(context, attrs) { }

        public interface IOnItemSelectedListener : global::Android.Runtime.IJavaObject
        {
            bool OnNavigationItemSelected(IMenuItem item);
        }

        private IOnItemSelectedListener listener;
        public void SetOnItemSelectedListener(IOnItemSelectedListener listener) { this.listener = listener; }
        public List<IMenuItem> MenuItems { get; } = new List<IMenuItem>();
        public int SelectedItemId { get; set; }

        /// <summary>A user's tap on a menu item: the listener decides whether it becomes the selected one.</summary>
        public void Select(int itemId)
        {
            var item = MenuItems.FirstOrDefault(i => i.ItemId == itemId) ?? throw new ArgumentException("no such menu item");
            if (listener?.OnNavigationItemSelected(item) != false) SelectedItemId = itemId;
        }

        internal sealed class MenuItem : Java.Lang.Object, IMenuItem
        {
            public int ItemId { get; set; }
            public string TitleFormatted { get; set; }
        }
    }
}

namespace Google.Android.Material.BottomNavigation
{
    public class BottomNavigationView : global::Google.Android.Material.Navigation.NavigationBarView
    {
        public BottomNavigationView(Context context, global::Android.Util.IAttributeSet attrs) : base(context, attrs)
        {
            var menu = attrs?.GetAttributeValue("menu");
            if (menu == null) return;
            var file = System.IO.Path.Combine(StandIn.ResourceTable.ResDir, "menu", menu.Substring(menu.IndexOf('/') + 1) + ".xml");
            foreach (var e in System.Xml.Linq.XDocument.Load(file).Descendants().Where(e => e.Name.LocalName == "item"))
            {
                var a = new StandIn.XmlAttributes(e);
                MenuItems.Add(new MenuItem { ItemId = StandIn.ResourceTable.ResolveId(a.GetAttributeValue("id")), TitleFormatted = StandIn.ResourceTable.ResolveText(a.GetAttributeValue("title")) });
            }
            if (MenuItems.Count > 0) SelectedItemId = MenuItems[0].ItemId;
        }
    }
}
