/*
 * Checks the machine's replies to each firmware step, with initialization checked against the
 * timestamp and activation against a target id. It also parses update targets and the busy status.
 */
using System.Collections.Generic;

namespace Synovia.Core.FirmwareUpdate
{
    public interface IFirmwareUpdateResponseParser
    {
        void ValidateUploadResult(string response);
        void ValidateInitializationResult(string response, int timestamp);
        void ValidateActivationResult(string response, string targetId);
        void ValidateStartUpdateResult(string response);
        IEnumerable<IUpdateTarget> ParseUpdateTargets(string response);
        bool ParseBusyStatus(string response);
    }
}
