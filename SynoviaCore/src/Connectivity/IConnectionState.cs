namespace Synovia.Core.Connectivity
{
    /// <summary>
    /// Reports whether a connection is currently established.
    /// </summary>
    public interface IConnectionState
    {
        /// <summary>
        ///     Returns true if the connection is established.
        /// </summary>
        bool IsConnected();
    }
}
