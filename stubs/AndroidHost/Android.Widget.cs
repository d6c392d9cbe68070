// Stand-in for Android.Widget: text views, buttons, checkables with Android's event rules (a Checked setter raises
// CheckedChange on a change; a RadioGroup keeps one checked; a NumberPicker's Value setter is silent and clamps),
// layouts, and toasts (recorded for the phone's `show`).
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    public enum ToastLength { Short = 0, Long = 1 }

    public class Toast : Java.Lang.Object
    {
        private readonly string text;
        private Toast(string text) { this.text = text; }
        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(text);
        public void Show() => StandIn.Phone.Toast(text);
    }

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context) { }
        public FrameLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
        /// <summary>
        /// The defStyle argument is dropped here; on Android it names the style attribute that
        /// supplies default values.
        /// </summary>
        public FrameLayout(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs) { }
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context) { }
        public LinearLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class TextView : View
    {
        public TextView(Context context) : base(context) { }
        public TextView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        private string text = "";
        public string Text { get => text; set { CheckThread(); text = value; } }
        /// <summary>
        /// The buffer type is ignored here; on Android it chooses what kind of text object the view
        /// keeps.
        /// </summary>
        public void SetText(string text, BufferType type) { Text = text; }
        /// <summary>
        /// A plain property here, so reading it gives back exactly the value set. On Android,
        /// setting it uses sp units and reading it gives pixels.
        /// </summary>
        public float TextSize { get; set; }

        public enum BufferType { Normal = 0, Spannable = 1, Editable = 2 }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context) { }
        public Button(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class CompoundButton : Button
    {
        public CompoundButton(Context context, IAttributeSet attrs) : base(context, attrs) { }

        private bool isChecked;
        public virtual bool Checked
        {
            get => isChecked;
            set
            {
                if (isChecked == value) return;
                isChecked = value;
                CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value));
                OnCheckedChanged(value);
            }
        }

        internal virtual void OnCheckedChanged(bool value) { }

        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        public virtual void Toggle() => Checked = !Checked;

        /// <summary>A user's tap toggles a checkable before its click listeners run, as Android does.</summary>
        public override bool PerformClick()
        {
            Toggle();
            return base.PerformClick();
        }

        public class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(bool isChecked) { IsChecked = isChecked; }
            public bool IsChecked { get; }
        }
    }

    public class CheckBox : CompoundButton
    {
        public CheckBox(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class RadioButton : CompoundButton
    {
        public RadioButton(Context context, IAttributeSet attrs) : base(context, attrs) { }

        /// <summary>A radio button is not unchecked by a tap on it.</summary>
        public override void Toggle() { if (!Checked) Checked = true; }

        internal override void OnCheckedChanged(bool value)
        {
            if (Parent is RadioGroup group) group.ChildChecked(this, value);
        }
    }

    public class RadioGroup : LinearLayout
    {
        public RadioGroup(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public int CheckedRadioButtonId { get; private set; } = -1;
        public event EventHandler<CheckedChangeEventArgs> CheckedChange;
        private bool propagating;

        public override void AddView(View child)
        {
            base.AddView(child);
            if (child is RadioButton rb && rb.Checked) ChildChecked(rb, true);
        }

        public void Check(int id)
        {
            if (id != -1 && id == CheckedRadioButtonId) return;
            if (id == -1) { ClearCheck(); return; }
            // An id that no child RadioButton has leaves the group unchanged here. Android's check
            // still records that id and notifies its listener.
            if (FindViewById(id) is RadioButton rb) rb.Checked = true;
        }

        public void ClearCheck()
        {
            if (CheckedRadioButtonId == -1) return;
            propagating = true;
            if (FindViewById(CheckedRadioButtonId) is RadioButton old) old.Checked = false;
            propagating = false;
            SetChecked(-1);
        }

        internal void ChildChecked(RadioButton button, bool isChecked)
        {
            if (propagating) return;
            if (!isChecked) { if (button.Id == CheckedRadioButtonId) SetChecked(-1); return; }
            propagating = true;
            if (CheckedRadioButtonId != -1 && CheckedRadioButtonId != button.Id && FindViewById(CheckedRadioButtonId) is RadioButton old) old.Checked = false;
            propagating = false;
            SetChecked(button.Id);
        }

        private void SetChecked(int id)
        {
            CheckedRadioButtonId = id;
            CheckedChange?.Invoke(this, new CheckedChangeEventArgs(id));
        }

        public class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(int checkedId) { CheckedId = checkedId; }
            public int CheckedId { get; }
        }
    }

    public class NumberPicker : LinearLayout
    {
        public NumberPicker(Context context, IAttributeSet attrs) : base(context, attrs) { }

        private int minValue, maxValue, value;
        public int MinValue { get => minValue; set { minValue = value; if (maxValue < value) maxValue = value; this.value = Math.Clamp(this.value, minValue, maxValue); } }
        public int MaxValue { get => maxValue; set { maxValue = value; if (minValue > value) minValue = value; this.value = Math.Clamp(this.value, minValue, maxValue); } }

        /// <summary>Set in code: clamped to [MinValue, MaxValue], and no ValueChanged, as on Android.</summary>
        public int Value { get => value; set => this.value = Math.Clamp(value, minValue, maxValue); }

        public string[] DisplayedValues { get; private set; }
        /// <summary>
        /// Any array is kept here. Android throws IllegalArgumentException when the array is
        /// shorter than MaxValue - MinValue + 1.
        /// </summary>
        public void SetDisplayedValues(string[] displayedValues) { DisplayedValues = displayedValues; }

        public event EventHandler<ValueChangeEventArgs> ValueChanged;

        /// <summary>A user's change: the new value, then ValueChanged.</summary>
        public void UserSetValue(int newValue)
        {
            int old = value;
            Value = newValue;
            if (old != value) ValueChanged?.Invoke(this, new ValueChangeEventArgs());
        }

        public class ValueChangeEventArgs : EventArgs { }
    }
}
