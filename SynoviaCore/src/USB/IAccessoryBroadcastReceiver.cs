/*
 * Publishes a single event, raised when an accessory is disconnected.
 */
using System;

namespace Synovia.Core.USB
{
    public interface IAccessoryBroadcastReceiver
    {
        event EventHandler<EventArgs> AccessoryDisconnectedEvent;
    }
}
