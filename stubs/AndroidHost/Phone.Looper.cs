// The stand-in phone's main looper: one thread that runs lifecycle calls, posts, delayed posts and the
// continuations of awaits started on it (a SynchronizationContext, as on Android's main thread).
using System;
using System.Collections.Generic;
using System.Threading;

namespace StandIn
{
    public static partial class Phone
    {
        private static readonly object gate = new object();
        private static readonly SortedList<(long, long), Action> queue = new SortedList<(long, long), Action>();
        private static long sequence;
        private static Thread looperThread;
        private static bool busy;
        private static readonly System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();

        public static bool IsLooperThread => Thread.CurrentThread == looperThread;

        private sealed class LooperContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => Phone.Post(() => d(state));
            public override void Send(SendOrPostCallback d, object state) => Run(() => d(state));
        }

        private static void EnsureLooper()
        {
            lock (gate)
            {
                if (looperThread != null) return;
                looperThread = new Thread(Loop) { IsBackground = true, Name = "main" };
                looperThread.Start();
            }
        }

        private static void Loop()
        {
            SynchronizationContext.SetSynchronizationContext(new LooperContext());
            while (true)
            {
                Action next = null;
                lock (gate)
                {
                    while (next == null)
                    {
                        if (queue.Count > 0 && queue.Keys[0].Item1 <= clock.ElapsedMilliseconds)
                        {
                            next = queue.Values[0];
                            queue.RemoveAt(0);
                            busy = true;
                        }
                        else
                        {
                            Monitor.PulseAll(gate);
                            int wait = queue.Count > 0 ? (int)Math.Max(1, queue.Keys[0].Item1 - clock.ElapsedMilliseconds) : Timeout.Infinite;
                            Monitor.Wait(gate, wait);
                        }
                    }
                }
                try { next(); }
                catch (Exception e) { Crash(e); }
                finally { lock (gate) { busy = false; Monitor.PulseAll(gate); } }
            }
        }

        /// <summary>An exception that escapes a looper call ends the app on Android; here it is printed and kept.</summary>
        public static Exception LastCrash { get; set; }

        private static void Crash(Exception e)
        {
            LastCrash = e;
            Print("CRASH " + e);
        }

        public static void Post(Action action) => PostDelayed(action, 0);

        public static void PostDelayed(Action action, long delayMillis)
        {
            EnsureLooper();
            lock (gate)
            {
                queue.Add((clock.ElapsedMilliseconds + Math.Max(0, delayMillis), sequence++), action);
                Monitor.PulseAll(gate);
            }
        }

        /// <summary>Runs the action on the looper and waits for it (inline when already on the looper).</summary>
        public static void Run(Action action)
        {
            if (IsLooperThread) { action(); return; }
            Exception error = null;
            using var done = new ManualResetEventSlim();
            Post(() => { try { action(); } catch (Exception e) { error = e; } finally { done.Set(); } });
            done.Wait();
            if (error != null) System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(error).Throw();
        }

        public static T Run<T>(Func<T> func)
        {
            T result = default;
            Run(() => { result = func(); });
            return result;
        }

        /// <summary>Waits until the looper has nothing due now (posts scheduled later stay queued).</summary>
        public static void Idle()
        {
            EnsureLooper();
            lock (gate)
            {
                while (busy || (queue.Count > 0 && queue.Keys[0].Item1 <= clock.ElapsedMilliseconds)) Monitor.Wait(gate, 50);
            }
        }

        /// <summary>Lets the given time pass on the phone, running what falls due, then waits for idle.</summary>
        public static void Wait(int millis)
        {
            Thread.Sleep(millis);
            Idle();
        }
    }
}
