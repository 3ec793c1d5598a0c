/*
 * Turns the machine's text replies into a pass, a thrown ResponseParserException, or typed data.
 * Each Validate method compares the result text taken out by the inherited ParseResult with the
 * expected sentence, exactly and case-sensitively. The state readers also require the result
 * "Update state" and read the JSON "data" object.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Synovia.Core.ResponseParser;

namespace Synovia.Core.FirmwareUpdate
{
    /// <summary>
    /// Checks the machine's replies to the update steps; an unexpected result throws
    /// ResponseParserException carrying the machine's text.
    /// </summary>
    public class FirmwareUpdateResponseParser : ResponseParser.ResponseParser, IFirmwareUpdateResponseParser
    {
        public void ValidateUploadResult(string response)
        {
            Expect(response, "Firmware upload success");
        }

        public void ValidateInitializationResult(string response, int timestamp)
        {
            Expect(response, $"Update initialized: {timestamp}");
        }

        public void ValidateActivationResult(string response, string targetId)
        {
            Expect(response, $"Activated update target: {targetId}");
        }

        public void ValidateStartUpdateResult(string response)
        {
            Expect(response, "Update started");
        }

        public IEnumerable<IUpdateTarget> ParseUpdateTargets(string response)
        {
            // A missing "targets" member gives an empty list, so callers see no devices, not an
            // error.
            return Data(response)["targets"]?.ToObject<List<UpdateTarget>>() ?? new List<UpdateTarget>();
        }

        public bool ParseBusyStatus(string response)
        {
            // An absent or null "busy" throws, so it is never read as idle.
            return (bool?) Data(response)["busy"] ?? throw new ResponseParserException("Update state has no busy status", null);
        }

        /// <summary>
        /// The "data" of an update state reply.
        /// </summary>
        private JObject Data(string response)
        {
            // Checked before parsing, so a reply with another result fails with the machine's
            // text, not with a JSON error.
            Expect(response, "Update state");
            try
            {
                // Missing "data" gives an empty object; a reply that is not JSON, or whose "data"
                // is not an object, becomes ResponseParserException.
                return JObject.Parse(response).Value<JObject>("data") ?? new JObject();
            }
            catch (Exception exception) when (exception is JsonException || exception is InvalidCastException)
            {
                throw new ResponseParserException("Update state has no data", exception);
            }
        }

        private void Expect(string response, string expected)
        {
            string result = ParseResult(response);
            if (!string.Equals(result, expected, StringComparison.Ordinal))
            {
                throw new ResponseParserException("Machine answered: " + result, null);
            }
        }

        /// <summary>
        /// Filled by ToObject from each entry of "targets".
        /// </summary>
        private class UpdateTarget : IUpdateTarget
        {
            public string Id { get; set; }
            public string DeviceName { get; set; }
            public string LastFirmware { get; set; }
            public int Progress { get; set; }
            public string SerialNumber { get; set; }
            public UpdateTargetStatus Status { get; set; }
        }
    }
}
