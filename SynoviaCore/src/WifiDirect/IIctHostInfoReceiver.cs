/*
 * Listens for and receives host info asynchronously for a given ConnectionProtocol. Its
 * connection-lost method has the EventHandler signature, so it can be subscribed to an event.
 */
using Synovia.Core.Connectivity;
using System;
using System.Threading.Tasks;

namespace Synovia.Core.WifiDirect
{
    public interface IIctHostInfoReceiver
    {
        void StartListening();
        void CloseConnection();
        Task<IIctHostInfo> ReceiveHostInfoAsync(ConnectionProtocol version);
        void IctHostInfoReceiverOnConnectionLost(object sender, EventArgs e);
    }
}
