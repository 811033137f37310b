// Stands in for Android.OS.Looper: the main thread's message queue. Prepare() makes the calling
// thread the UI thread; Loop() runs its work until Quit() (the host), RunUntil/RunFor run it for a
// while (tests). Timers and async continuations (through its SynchronizationContext) run on it.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace Android.OS
{
    public sealed class Looper
    {
        static Looper s_main;

        readonly object _gate = new object();
        readonly Queue<Action> _queue = new Queue<Action>();
        readonly List<(long Due, Action Work)> _timers = new List<(long Due, Action Work)>();
        readonly Stopwatch _clock = Stopwatch.StartNew();
        readonly Thread _thread = Thread.CurrentThread;
        readonly SynchronizationContext _context;
        bool _quit;

        // Run after each work item (the screen follows what the work changed).
        internal readonly List<Action> AfterWork = new List<Action>();

        Looper()
        {
            _context = new LooperSynchronizationContext(this);
        }

        public static Looper MainLooper => s_main;

        public bool IsCurrentThread => Thread.CurrentThread == _thread;

        // Makes the calling thread the main thread with a fresh queue; an earlier looper stops.
        public static void Prepare()
        {
            s_main?.Quit();
            s_main = new Looper();
            SynchronizationContext.SetSynchronizationContext(s_main._context);
        }

        // Runs work until Quit().
        public static void Loop()
        {
            var looper = Current();
            while (!looper.IsQuit)
                if (looper.RunOne(long.MaxValue))
                    looper.RunAfterWork();
        }

        // Runs work until the condition holds (true) or the timeout passes (false).
        public static bool RunUntil(Func<bool> condition, TimeSpan timeout)
        {
            var looper = Current();
            long end = looper._clock.ElapsedTicks + ToTicks(timeout);
            while (!condition())
            {
                if (looper.IsQuit || looper._clock.ElapsedTicks >= end)
                    return condition();
                looper.RunSlice(end);
            }
            return true;
        }

        // Runs work for the given time.
        public static void RunFor(TimeSpan time)
        {
            var looper = Current();
            long end = looper._clock.ElapsedTicks + ToTicks(time);
            while (!looper.IsQuit && looper._clock.ElapsedTicks < end)
                looper.RunSlice(end);
        }

        public void Quit()
        {
            lock (_gate)
            {
                _quit = true;
                Monitor.PulseAll(_gate);
            }
        }

        public bool IsQuit
        {
            get { lock (_gate) return _quit; }
        }

        public void Post(Action work) => PostDelayed(work, TimeSpan.Zero);

        public void PostDelayed(Action work, TimeSpan delay)
        {
            lock (_gate)
            {
                if (_quit)
                    return;
                if (delay <= TimeSpan.Zero)
                    _queue.Enqueue(work);
                else
                {
                    long due = _clock.ElapsedTicks + ToTicks(delay);
                    int i = _timers.FindIndex(t => t.Due > due);
                    _timers.Insert(i < 0 ? _timers.Count : i, (due, work));
                }
                Monitor.PulseAll(_gate);
            }
        }

        static Looper Current()
        {
            var looper = s_main ?? throw new InvalidOperationException("Looper.Prepare() was not called.");
            if (!looper.IsCurrentThread)
                throw new InvalidOperationException("The main looper runs only on the thread that prepared it.");
            return looper;
        }

        static long ToTicks(TimeSpan time) =>
            time == Timeout.InfiniteTimeSpan || time >= TimeSpan.FromDays(365)
                ? long.MaxValue / 2
                : (long)(time.TotalSeconds * Stopwatch.Frequency);

        // For tests: short waits, so what other threads or the test itself changed is seen soon;
        // the screen follows after each slice, whether work ran or not.
        void RunSlice(long end)
        {
            RunOne(Math.Min(end, _clock.ElapsedTicks + ToTicks(TimeSpan.FromMilliseconds(10))));
            RunAfterWork();
        }

        void RunAfterWork()
        {
            foreach (var after in AfterWork.ToArray())
                after();
        }

        // Runs one work item, waiting for one until the clock reaches `until` (stopwatch ticks);
        // false when none came.
        bool RunOne(long until)
        {
            Action work;
            lock (_gate)
            {
                while (true)
                {
                    if (_quit)
                        return false;
                    long now = _clock.ElapsedTicks;
                    while (_timers.Count > 0 && _timers[0].Due <= now)
                    {
                        _queue.Enqueue(_timers[0].Work);
                        _timers.RemoveAt(0);
                    }
                    if (_queue.Count > 0)
                    {
                        work = _queue.Dequeue();
                        break;
                    }
                    long wake = _timers.Count > 0 ? Math.Min(until, _timers[0].Due) : until;
                    if (now >= until)
                        return false;
                    double ms = (wake - now) * 1000.0 / Stopwatch.Frequency;
                    Monitor.Wait(_gate, (int)Math.Clamp(Math.Ceiling(ms), 1, int.MaxValue));
                }
            }
            if (SynchronizationContext.Current != _context)
                SynchronizationContext.SetSynchronizationContext(_context);
            work();
            return true;
        }

        sealed class LooperSynchronizationContext : SynchronizationContext
        {
            readonly Looper _looper;

            public LooperSynchronizationContext(Looper looper) => _looper = looper;

            public override void Post(SendOrPostCallback d, object state) => _looper.Post(() => d(state));

            public override void Send(SendOrPostCallback d, object state)
            {
                if (_looper.IsCurrentThread)
                {
                    d(state);
                    return;
                }
                using (var done = new ManualResetEventSlim())
                {
                    _looper.Post(() =>
                    {
                        try { d(state); }
                        finally { done.Set(); }
                    });
                    done.Wait();
                }
            }

            public override SynchronizationContext CreateCopy() => this;
        }
    }
}
