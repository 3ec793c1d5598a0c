using System;
using System.Threading;

namespace Synovia.Core.PeriodicTask
{
    /// <summary>
    /// Runs the action after each period until Stop; a new Start replaces the running one.
    /// </summary>
    public class PeriodicTask : IPeriodicTask
    {
        private readonly object timerLock = new object();
        private Timer timer;

        public void Start(Action<DateTime> periodicAction, TimeSpan period)
        {
            lock (timerLock)
            {
                timer?.Dispose();
                timer = new Timer(state => periodicAction(DateTime.Now), null, period, period);
            }
        }

        public void Stop()
        {
            lock (timerLock)
            {
                timer?.Dispose();
                timer = null;
            }
        }
    }
}
