namespace Synovia.Core.Connectivity
{
    /// <summary>
    ///     Wireless connection signal strength
    /// </summary>
    public enum SignalStrength
    {
        /// <summary>
        /// Ordered from no signal up to good.
        /// </summary>
        None, Weak, Good
    }
}
