namespace Synovia.Core.Connectivity
{
    /// <summary>
    /// Intelligent Compact HD connection state
    /// </summary>
    public enum ConnectionState
    {
        /// <summary>
        /// Includes the transitional states between connected and disconnected.
        /// </summary>
        NotConnected, Connecting, Connected, Disconnecting
    }
}
