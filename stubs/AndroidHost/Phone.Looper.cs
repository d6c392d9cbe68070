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
            // An await's continuation brings its own execution context, so it is queued as it is.
            public override void Post(SendOrPostCallback d, object state) => Enqueue(() => d(state), 0);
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

        /// <summary>Starts a new phone's work: what the earlier one left running is dropped from now on.</summary>
        private static void NewGeneration() { lock (gate) { queue.Clear(); owner.Value = ++generation; } }

        private static void Crash(Exception e)
        {
            LastCrash = e;
            Print("CRASH " + e);
        }

        public static void Post(Action action) => PostDelayed(action, 0);

        /// <summary>Which phone (since the last Reset) a piece of work belongs to; it flows into tasks, timers and posts.</summary>
        private static readonly AsyncLocal<int> owner = new AsyncLocal<int>();
        private static int generation;

        /// <summary>Work of an earlier phone (a post from a thread or timer it left running) is dropped, not run on this one.</summary>
        public static void PostDelayed(Action action, long delayMillis)
        {
            int from = owner.Value;
            var context = ExecutionContext.Capture();
            Enqueue(() => { if (from == generation) ExecutionContext.Run(context, _ => action(), null); }, delayMillis);
        }

        private static void Enqueue(Action action, long delayMillis)
        {
            EnsureLooper();
            lock (gate)
            {
                queue.Add((clock.ElapsedMilliseconds + Math.Max(0, delayMillis), sequence++), action);
                Monitor.PulseAll(gate);
            }
        }

        /// <summary>Runs the action on the looper and waits for it (inline when already on the looper); the caller acts
        /// on the current phone.</summary>
        public static void Run(Action action)
        {
            if (IsLooperThread) { action(); return; }
            owner.Value = generation;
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
