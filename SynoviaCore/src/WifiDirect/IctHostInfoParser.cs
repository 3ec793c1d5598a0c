/*
 * Turns the host info line received from the machine into an IctHostInfo. It returns null when the
 * text is missing, is not valid JSON, or has no ipAddress. Parse errors are logged as warnings.
 */
using Common.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Synovia.Core.WifiDirect
{
    /// <summary>
    /// Reads {"ipAddress", "macAddress", "name"}; anything else (an error text, no address) gives
    /// null.
    /// </summary>
    public class IctHostInfoParser : IIctHostInfoParser
    {
        private static readonly ILog Log = LogManager.GetLogger<IctHostInfoParser>();

        public IIctHostInfo ParseIctHostInfo(string json)
        {
            try
            {
                // A null line becomes an empty string; its parse error is caught below and gives
                // null.
                var hostInfo = JObject.Parse(json ?? string.Empty);
                var ipAddress = (string) hostInfo["ipAddress"];
                return string.IsNullOrEmpty(ipAddress)
                    ? null
                    : new IctHostInfo(ipAddress, (string) hostInfo["macAddress"], (string) hostInfo["name"]);
            }
            catch (JsonException exception)
            {
                Log.Warn($"Invalid host info '{json}': {exception.Message}");
                return null;
            }
        }
    }
}
