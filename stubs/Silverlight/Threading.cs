// Stand-in for the Silverlight runtime: System.Windows.Threading, and the UI thread that runs the plug-in.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace System.Windows.Threading
{
    /// <summary>
    /// The UI thread: runs, in order, the work posted to this context and the ticks of started
    /// DispatcherTimers, on the thread that calls Run (the host's, or a test's).
    /// </summary>
    public class UIThread : SynchronizationContext
    {
        readonly Queue<KeyValuePair<SendOrPostCallback, object>> work = new Queue<KeyValuePair<SendOrPostCallback, object>>();
        internal readonly List<DispatcherTimer> Timers = new List<DispatcherTimer>();
        bool quit;

        public override void Post(SendOrPostCallback d, object state)
        {
            lock (work)
            {
                work.Enqueue(new KeyValuePair<SendOrPostCallback, object>(d, state));
                Monitor.Pulse(work);
            }
        }

        public override SynchronizationContext CreateCopy()
        {
            return this;
        }

        /// <summary>Makes Run return.</summary>
        public void Quit()
        {
            quit = true;
            Post(o => { }, null);
        }

        /// <summary>
        /// Runs this thread until done answers true (true is returned), Quit is called or the
        /// timeout passes (false). An exception thrown by the work or a tick leaves Run.
        /// </summary>
        public bool Run(Func<bool> done, TimeSpan timeout)
        {
            var previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(this);
            var end = timeout == Timeout.InfiniteTimeSpan ? DateTime.MaxValue : DateTime.UtcNow + timeout;
            quit = false;
            try
            {
                while (true)
                {
                    if (done != null && done()) return true;
                    if (quit) return false;
                    KeyValuePair<SendOrPostCallback, object>[] posted;
                    lock (work)
                    {
                        posted = work.ToArray();
                        work.Clear();
                    }
                    foreach (var item in posted) item.Key(item.Value);
                    DispatcherTimer[] due;
                    lock (Timers) due = Timers.Where(o => o.Due <= DateTime.UtcNow).OrderBy(o => o.Due).ToArray();
                    foreach (var timer in due)
                    {
                        lock (Timers) if (!Timers.Contains(timer)) continue;
                        timer.Fire();
                    }
                    if (posted.Length > 0 || due.Length > 0) continue;
                    var now = DateTime.UtcNow;
                    if (now >= end) return false;
                    var next = end;
                    lock (Timers) foreach (var timer in Timers) if (timer.Due < next) next = timer.Due;
                    lock (work)
                    {
                        if (work.Count == 0) Monitor.Wait(work, TimeSpan.FromMilliseconds(Math.Max(1, Math.Min((next - now).TotalMilliseconds, 1000))));
                    }
                }
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previous);
            }
        }
    }

    /// <summary>
    /// Ticks on the UI thread it was made on; the next tick is due one Interval (1 ms at least)
    /// after the last one ran.
    /// </summary>
    public class DispatcherTimer
    {
        readonly UIThread thread;
        internal DateTime Due;
        public event EventHandler Tick;
        public TimeSpan Interval { get; set; }

        public DispatcherTimer()
        {
            thread = SynchronizationContext.Current as UIThread;
            if (thread == null) throw new InvalidOperationException("DispatcherTimer needs the UI thread.");
        }

        public void Start()
        {
            lock (thread.Timers)
            {
                Due = NextDue();
                if (!thread.Timers.Contains(this)) thread.Timers.Add(this);
            }
        }

        public void Stop()
        {
            lock (thread.Timers) thread.Timers.Remove(this);
        }

        internal void Fire()
        {
            if (Tick != null) Tick(this, EventArgs.Empty);
            Due = NextDue();
        }

        DateTime NextDue()
        {
            return DateTime.UtcNow + (Interval < TimeSpan.FromMilliseconds(1) ? TimeSpan.FromMilliseconds(1) : Interval);
        }
    }
}
