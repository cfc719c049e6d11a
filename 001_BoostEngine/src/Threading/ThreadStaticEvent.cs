using System;
using System.Collections.Generic;
using System.Threading;

using Boost.Engine.Lifetime;

namespace Boost.Engine.Threading
{
    /// <summary>
    /// The ThreadStaticEvent encapsulates an <see cref="AutoResetEvent"/>
    /// that is statically accessible for each thread alive.
    /// </summary>
    public class ThreadStaticEvent : IDisposable
    {
        #region Static members

        private static Object lockEventLookup = new Object();
        private static Dictionary<Int32, AutoResetEvent> eventLookup = new Dictionary<Int32, AutoResetEvent>();

        /// <summary>
        /// The <see cref="AutoResetEvent"/> for the current thread.
        /// </summary>
        public static AutoResetEvent Event
        {
            get
            {
                // Throws KeyNotFoundException if no ThreadStaticEvent was constructed on this
                // thread, or after it was disposed.
                lock (lockEventLookup) return eventLookup[Thread.CurrentThread.ManagedThreadId];
            }
        }

        #endregion Static members

        #region Construction/Destruction
        /// <summary>
        /// Creates a new <see cref="AutoResetEvent"/> for the current thread.
        /// </summary>
        public ThreadStaticEvent()
        {
            // Must be constructed on the thread that will use Event; a second instance on the same
            // thread throws ArgumentException from Add.
            lock (lockEventLookup) eventLookup.Add(Thread.CurrentThread.ManagedThreadId, new AutoResetEvent(false));
        }

        /// <summary>
        /// Disposes (safely) the <see cref="Event"/> for the current thread.
        /// </summary>
        public void Dispose()
        {
            // Dispose must run on the same thread that constructed the instance, since the lookup
            // is keyed by the calling thread's id.
            lock (lockEventLookup)
            {
                AutoResetEvent myEvent = eventLookup[Thread.CurrentThread.ManagedThreadId];
                SafeDispose.Dispose(ref myEvent);
                eventLookup.Remove(Thread.CurrentThread.ManagedThreadId);
            }
        }
        #endregion Construction/Destruction
    }
}
