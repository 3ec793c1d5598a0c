/*
 * Starts an action that receives a DateTime, runs it with the given TimeSpan period, and stops it.
 */
using System;

namespace Synovia.Core.PeriodicTask
{
    public interface IPeriodicTask
    {
        void Start(Action<DateTime> periodicAction, TimeSpan period);
        void Stop();
    }
}
