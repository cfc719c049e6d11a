/*
 * Implements wait, signal and broadcast over one auto-reset event with two interlocked counters:
 * waiters not yet woken, and wakeups granted but not yet consumed. Wait must be called while
 * holding the given monitor; it releases the monitor while blocked and re-enters it before
 * returning.
 */
using System;

namespace Boost.Engine.Threading
{
    /// <summary>
    /// A .Net 2.0/Windows CE condition variable implementation.
    /// </summary>
    /// <remarks>
    /// Not bug free. Spurious wakeups are only problem that is known.
    /// </remarks>
    internal class ConditionVariable
    {
        private int waitCount;
        private int wakeCount;
        private System.Threading.AutoResetEvent wakeEvent;

        public ConditionVariable()
        {
            waitCount = 0;
            wakeCount = 0;
            wakeEvent = new System.Threading.AutoResetEvent(false);
        }

        public void Wait(Object monitor)
        {
            System.Threading.Interlocked.Increment(ref waitCount);
            System.Threading.Monitor.Exit(monitor);
            this.wakeEvent.WaitOne();
            // Each woken waiter consumes one wakeup, and if any remain it sets the event again,
            // because an auto-reset event releases only one thread per Set.
            if (System.Threading.Interlocked.Decrement(ref wakeCount) > 0)
                this.wakeEvent.Set();
            System.Threading.Monitor.Enter(monitor);
        }

        public void Signal()
        {
            if (InterlockedEx.TryDecrement(ref waitCount) &&
                System.Threading.Interlocked.Increment(ref wakeCount) == 1)
                this.wakeEvent.Set();
        }

        public void Broadcast()
        {
            int oldWaitCount = System.Threading.Interlocked.Exchange(ref waitCount, 0);
            // Moves all current waiters into the wake count at once, setting the event only when
            // the Add result equals the number moved; Wait then passes the wake along one thread
            // at a time.
            if (oldWaitCount > 0 && InterlockedEx.Add(ref wakeCount, oldWaitCount) == oldWaitCount)
                this.wakeEvent.Set();
        }
    }
}
