/*
 * Builds an IIctHostInfo from a JSON string.
 */
namespace Synovia.Core.WifiDirect
{
    public interface IIctHostInfoParser
    {
        IIctHostInfo ParseIctHostInfo(string json);
    }
}
