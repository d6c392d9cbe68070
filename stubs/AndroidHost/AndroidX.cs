// Stand-in for AndroidX (AppCompat, Fragment, Lifecycle, Activity.Result, Core): fragments run by the stand-in
// phone's fragment manager (a commit runs after the current call, as on Android), view models kept per owner,
// activity results answered by the phone's system prompts, and the AppCompat alert dialog.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.OS;
using Android.Views;

namespace AndroidX.Core.App { public static class NotificationCompat { } }
namespace AndroidX.Core.Content { public static class ContextCompat { } }
namespace AndroidX.AppCompat.Widget { public class Toolbar { } }

namespace AndroidX.AppCompat.View
{
    public class ContextThemeWrapper : ContextWrapper
    {
        public ContextThemeWrapper(Context baseContext, int themeResId) : base(baseContext) { ThemeResId = themeResId; }
        public int ThemeResId { get; }
    }
}

namespace AndroidX.AppCompat.App
{
    public class AppCompatActivity : AndroidX.Fragment.App.FragmentActivity { }

    /// <summary>A dialog with a title, a message and up to three buttons, which `dialog positive|negative|neutral` presses.</summary>
    public class AlertDialog : global::Android.App.Dialog
    {
        public AlertDialog(Context context) : base(context) { }
        public string Title { get; internal set; }
        public string Message { get; internal set; }
        public bool Cancelable { get; internal set; } = true;
        internal readonly Dictionary<int, (string Text, EventHandler<DialogClickEventArgs> Handler)> buttons = new Dictionary<int, (string, EventHandler<DialogClickEventArgs>)>();
        public const int ButtonPositive = -1, ButtonNegative = -2, ButtonNeutral = -3;

        public IReadOnlyDictionary<int, (string Text, EventHandler<DialogClickEventArgs> Handler)> Buttons => buttons;

        /// <summary>A user's press of a button: the dialog closes, then the button's handler runs.</summary>
        public void Press(int which)
        {
            if (!buttons.TryGetValue(which, out var b)) throw new InvalidOperationException("the dialog has no such button");
            Dismiss();
            b.Handler?.Invoke(this, new DialogClickEventArgs());
        }

        public class Builder : Java.Lang.Object
        {
            protected readonly AlertDialog dialog;
            public Builder(Context context) { dialog = new AlertDialog(context); }
            public Builder SetTitle(string title) { dialog.Title = title; return this; }
            public Builder SetMessage(string message) { dialog.Message = message; return this; }
            public Builder SetCancelable(bool cancelable) { dialog.Cancelable = cancelable; return this; }
            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) { dialog.buttons[ButtonPositive] = (text, handler); return this; }
            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) { dialog.buttons[ButtonNegative] = (text, handler); return this; }
            public Builder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler) { dialog.buttons[ButtonNeutral] = (text, handler); return this; }
            public AlertDialog Create() => dialog;
            public AlertDialog Show() { dialog.Show(); return dialog; }
        }
    }
}

namespace AndroidX.Lifecycle
{
    public interface IViewModelStoreOwner { }

    public class ViewModel : Java.Lang.Object { }

    /// <summary>Gives one instance of each view-model type per owner.</summary>
    public class ViewModelProvider : Java.Lang.Object
    {
        private static readonly System.Runtime.CompilerServices.ConditionalWeakTable<object, Dictionary<Type, ViewModel>> stores = new();
        private readonly Dictionary<Type, ViewModel> store;
        /// <summary>
        /// One store per owner object, kept for as long as that object lives. A recreated activity
        /// gets fresh view models here, whereas Android keeps them across configuration changes.
        /// </summary>
        public ViewModelProvider(IViewModelStoreOwner owner) { store = stores.GetOrCreateValue(owner); }

        public ViewModel Get(Java.Lang.Class modelClass)
        {
            lock (store)
            {
                if (!store.TryGetValue(modelClass.Type, out var vm)) store[modelClass.Type] = vm = (ViewModel)Activator.CreateInstance(modelClass.Type);
                return vm;
            }
        }
    }
}

namespace AndroidX.Fragment.App
{
    public class FragmentActivity : global::Android.App.Activity, AndroidX.Lifecycle.IViewModelStoreOwner
    {
        private FragmentManager fragmentManager;
        public FragmentManager SupportFragmentManager => fragmentManager ??= new FragmentManager(this);
    }

    public class Fragment : Java.Lang.Object, AndroidX.Lifecycle.IViewModelStoreOwner
    {
        public FragmentActivity Activity { get; internal set; }
        public global::Android.Content.Context Context => Activity;
        public global::Android.Content.Res.Resources Resources => Activity.Resources;
        public global::Android.Views.View View { get; internal set; }
        internal FragmentManager childFragmentManager;
        /// <summary>Places fragments in containers of this fragment's view; they pause, resume and go with it.</summary>
        public FragmentManager ChildFragmentManager => childFragmentManager ??= new FragmentManager(Activity, this);

        public string GetString(int resId) => Activity.GetString(resId);
        public void StartActivity(Intent intent) => Activity.StartActivity(intent);

        public virtual void OnCreate(Bundle savedInstanceState) { }
        public virtual global::Android.Views.View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;
        public virtual void OnResume() { }
        public virtual void OnPause() { }
        public virtual void OnDestroy() { }

        /// <summary>
        /// The contract is ignored and registration is accepted at any time. AndroidX throws
        /// IllegalStateException when a fragment registers after it has been created.
        /// </summary>
        public AndroidX.Activity.Result.ActivityResultLauncher RegisterForActivityResult(AndroidX.Activity.Result.Contract.ActivityResultContract contract, AndroidX.Activity.Result.IActivityResultCallback callback) =>
            new AndroidX.Activity.Result.ActivityResultLauncher(callback);
    }

    public class DialogFragment : Fragment
    {
        public global::Android.App.Dialog Dialog { get; private set; }
        public virtual global::Android.App.Dialog OnCreateDialog(Bundle savedInstanceState) => new global::Android.App.Dialog(Activity);

        /// <summary>
        /// The tag is ignored and the fragment is never added to the manager here. Android adds it
        /// under that tag.
        /// </summary>
        public void Show(FragmentManager manager, string tag)
        {
            StandIn.Phone.Post(() =>
            {
                Activity = manager.Activity;
                OnCreate(null);
                Dialog = OnCreateDialog(null);
                Dialog.Show();
                OnResume();
            });
        }

        /// <summary>
        /// Only the dialog is closed; the fragment gets no OnPause or OnDestroy here. Android also
        /// removes the fragment from its manager.
        /// </summary>
        public void Dismiss() { Dialog?.Dismiss(); }
        /// <summary>
        /// Not passed on to the dialog here; Android's DialogFragment applies this value to its
        /// Dialog.
        /// </summary>
        public bool Cancelable { get; set; } = true;
    }

    public class FragmentManager : Java.Lang.Object
    {
        internal readonly FragmentActivity Activity;
        private readonly Fragment parent;
        private readonly Dictionary<int, Fragment> added = new Dictionary<int, Fragment>();
        internal FragmentManager(FragmentActivity activity, Fragment parent = null) { Activity = activity; this.parent = parent; }
        public FragmentTransaction BeginTransaction() => new FragmentTransaction(this);
        public IEnumerable<Fragment> Fragments => added.Values;

        internal void Replace(int containerId, Fragment fragment)
        {
            if (Activity.IsDestroyed) return;
            var container = (parent == null ? Activity.FindViewById<ViewGroup>(containerId) : parent.View?.FindViewById<ViewGroup>(containerId)) ?? throw new Java.Lang.IllegalArgumentException("No view found for id 0x" + containerId.ToString("x") + " for fragment " + fragment.GetType().Name);
            if (added.TryGetValue(containerId, out var old)) Remove(containerId, old);
            added[containerId] = fragment;
            fragment.Activity = Activity;
            fragment.OnCreate(null);
            var view = fragment.OnCreateView(LayoutInflater.From(Activity), container, null);
            fragment.View = view;
            container.RemoveAllViews();
            if (view != null) container.AddView(view);
            fragment.OnResume();
        }

        private void Remove(int containerId, Fragment fragment)
        {
            var children = fragment.childFragmentManager;
            if (children != null) foreach (var inner in new List<KeyValuePair<int, Fragment>>(children.added)) children.Remove(inner.Key, inner.Value);
            fragment.OnPause();
            fragment.OnDestroy();
            added.Remove(containerId);
        }

        /// <summary>The activity is paused, resumed or ends: its fragments follow.</summary>
        internal void DispatchPause() { foreach (var f in new List<Fragment>(added.Values)) { f.childFragmentManager?.DispatchPause(); f.OnPause(); } }
        internal void DispatchResume() { foreach (var f in new List<Fragment>(added.Values)) { f.OnResume(); f.childFragmentManager?.DispatchResume(); } }
    }

    public class FragmentTransaction : Java.Lang.Object
    {
        private readonly FragmentManager manager;
        private readonly List<Action> ops = new List<Action>();
        internal FragmentTransaction(FragmentManager manager) { this.manager = manager; }
        public FragmentTransaction Replace(int containerViewId, Fragment fragment) { ops.Add(() => manager.Replace(containerViewId, fragment)); return this; }
        /// <summary>
        /// Always returns 0. Android returns the back-stack entry id, or a negative number when the
        /// transaction was not added to the back stack.
        /// </summary>
        public int Commit() { StandIn.Phone.Post(() => { foreach (var op in ops) op(); }); return 0; }
    }
}

namespace AndroidX.Activity.Result
{
    public interface IActivityResultCallback : Android.Runtime.IJavaObject
    {
        void OnActivityResult(Java.Lang.Object result);
    }

    public class ActivityResult : Java.Lang.Object
    {
        public ActivityResult(int resultCode, Intent data) { ResultCode = resultCode; Data = data; }
        public int ResultCode { get; }
        public Intent Data { get; }
    }

    /// <summary>Launches an intent for a result: the phone answers it (a system prompt waits for the user).</summary>
    public class ActivityResultLauncher : Java.Lang.Object
    {
        private readonly IActivityResultCallback callback;
        internal ActivityResultLauncher(IActivityResultCallback callback) { this.callback = callback; }
        public void Launch(Java.Lang.Object input) =>
            StandIn.Phone.LaunchForResult((Intent)input, (code, data) => callback.OnActivityResult(new ActivityResult(code, data)));
    }
}

namespace AndroidX.Activity.Result.Contract
{
    public abstract class ActivityResultContract : Java.Lang.Object { }

    public static class ActivityResultContracts
    {
        public class StartActivityForResult : ActivityResultContract { }
    }
}
