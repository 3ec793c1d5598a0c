/*
 * Exposes the ICT version and the supported device types, with an event raised when the version
 * changes.
 */
using System;
using System.Collections.Generic;

namespace Synovia.Core.DeviceInfo
{
    public interface IIctInfo
    {
        Version IctVersion { get; }
        IEnumerable<HemiDeviceType> SupportedDeviceTypes { get; }

        event EventHandler<EventArgs> IctVersionChanged;
    }
}
