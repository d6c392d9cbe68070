// Stand-in for Android.OS: Bundle, Build, Looper and Handler (the stand-in phone's one main looper thread).
using System;
using System.Collections.Generic;

namespace Android.OS
{
    public class Bundle : Java.Lang.Object { }

    public interface IBinder : Android.Runtime.IJavaObject { }

    public interface IParcelable : Android.Runtime.IJavaObject { }

    public enum BuildVersionCodes { }

    public static class Build
    {
        public static class VERSION
        {
            public static BuildVersionCodes SdkInt => (BuildVersionCodes)StandIn.Phone.SdkInt;
        }
    }

    public sealed class Looper : Java.Lang.Object
    {
        public static Looper MainLooper { get; } = new Looper();
        private Looper() { }
    }

    public class Handler : Java.Lang.Object
    {
        public Handler(Looper looper) { }
        public bool Post(Action action) { StandIn.Phone.Post(action); return true; }
        public bool Post(Java.Lang.IRunnable r) { StandIn.Phone.Post(r.Run); return true; }
        public bool PostDelayed(Java.Lang.IRunnable r, long delayMillis) { StandIn.Phone.PostDelayed(r.Run, delayMillis); return true; }
    }
}
