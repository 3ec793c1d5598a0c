using System;
using System.Collections.Generic;

namespace Synovia.Core.ErrorLog
{
    /// <summary>
    /// Poll and monitor the active errors.
    /// </summary>
    public interface IActiveErrorMonitor
    {
        /// <summary>
        /// Start polling active errors.
        /// Does nothing if polling has been already started.
        /// </summary>
        void StartPolling();

        /// <summary>
        /// Stop monitoring an active error.
        /// </summary>
        void StopPolling();

        /// <summary>
        /// Currently active errors.
        /// </summary>
        IList<IError> ActiveErrors { get; }

        /// <summary>
        /// Notified when the currently active errors have changed.
        /// </summary>
        event EventHandler<EventArgs> ActiveErrorsChanged;
    }
}
