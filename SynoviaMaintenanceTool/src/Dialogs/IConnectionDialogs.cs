/*
 * Contract for closing the connecting dialog and reacting to a lost connection; OnConnectionLost
 * has the EventHandler signature, so it can be subscribed to an event directly.
 */
using System;

namespace Synovia.MaintenanceTool.Dialogs
{
    public interface IConnectionDialogs
    {
        void CloseConnectingDialog();
        void OnConnectionLost(object sender, EventArgs eventArgs);
    }
}
