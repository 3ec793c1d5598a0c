/*
 * One logged or active error: its number and severity, the reporting device and subsystem, time,
 * user and extra info.
 */
using System;

namespace Synovia.Core.ErrorLog
{
    public interface IError
    {
        int ErrorNumber { get; }

        ErrorSeverity ErrorSeverity { get; }

        string DeviceId { get; }

        string SubSystem { get; }

        bool ErrorChecked { get; }

        DateTime Timestamp { get; }

        int UserId { get; }

        int ErrorInfo { get; }
    }
}
