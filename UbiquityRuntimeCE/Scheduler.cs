using System;
using System.Collections.Generic;
using System.Threading;

// SupportClient's timers: one-shot and recurring callbacks run on one worker thread.
internal sealed class Scheduler
{
    internal sealed class TimerHandle
    {
        internal ThreadStart Callback;
        internal int Due;
        internal int Period;
        internal bool Cancelled;
        internal Scheduler Owner;

        // Runs the callback after the given delay from now instead of its due time.
        public void Reschedule(int delay)
        {
            lock (Owner.timers)
            {
                Due = Environment.TickCount + delay;
                Monitor.PulseAll(Owner.timers);
            }
        }
    }

    private readonly List<TimerHandle> timers = new List<TimerHandle>();
    private Thread worker;
    private bool stopping;

    private TimerHandle Add(ThreadStart callback, int delay, int period)
    {
        TimerHandle handle = new TimerHandle();
        handle.Callback = callback;
        handle.Due = Environment.TickCount + delay;
        handle.Period = period;
        handle.Owner = this;
        lock (timers)
        {
            timers.Add(handle);
            Monitor.PulseAll(timers);
        }
        return handle;
    }

    public TimerHandle AddOneShot(ThreadStart callback, int delay) { return Add(callback, delay, 0); }
    public TimerHandle AddRecurring(ThreadStart callback, int period) { return Add(callback, period, period); }
    public TimerHandle AddRecurringDelayed(ThreadStart callback, int delay, int period) { return Add(callback, delay, period); }

    public void Cancel(TimerHandle handle)
    {
        if (handle == null)
        {
            return;
        }
        lock (timers)
        {
            handle.Cancelled = true;
            timers.Remove(handle);
        }
    }

    public void Start()
    {
        worker = new Thread(Run);
        worker.IsBackground = true;
        worker.Start();
    }

    public void Shutdown()
    {
        lock (timers)
        {
            stopping = true;
            timers.Clear();
            Monitor.PulseAll(timers);
        }
    }

    private void Run()
    {
        while (true)
        {
            TimerHandle next = null;
            lock (timers)
            {
                while (!stopping)
                {
                    int now = Environment.TickCount;
                    int wait = int.MaxValue;
                    foreach (TimerHandle handle in timers)
                    {
                        int left = handle.Due - now;
                        if (left <= 0)
                        {
                            next = handle;
                            break;
                        }
                        wait = Math.Min(wait, left);
                    }
                    if (next != null)
                    {
                        break;
                    }
                    Monitor.Wait(timers, wait == int.MaxValue ? Timeout.Infinite : wait);
                }
                if (stopping)
                {
                    return;
                }
                if (next.Period > 0)
                {
                    next.Due = Environment.TickCount + next.Period;
                }
                else
                {
                    timers.Remove(next);
                }
            }
            try
            {
                next.Callback();
            }
            catch (Exception exception)
            {
                Logger.LogException(exception);
            }
        }
    }
}
