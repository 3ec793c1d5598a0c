namespace Synovia.Core.Connectivity
{
    /// <summary>
    /// Intelligent Compact HD connection type
    /// </summary>
    public enum ConnectionType
    {
        /// <summary>
        /// NotConnected is a value of the enum itself, so check for it explicitly.
        /// </summary>
        WifiDirect, Usb, NotConnected
    }
}
