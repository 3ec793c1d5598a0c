/*
 * Event payload carrying one OrderState, set in the constructor and read-only afterwards.
 */
using System;

namespace Synovia.MaintenanceTool.DataStore
{
    public class OrderStateChangedEventArgs : EventArgs
    {
        public OrderStateChangedEventArgs(OrderState orderState)
        {
            OrderState = orderState;
        }

        public OrderState OrderState { get; }
    }
}
