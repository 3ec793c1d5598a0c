using System.Collections.Generic;
using System.IO;

namespace Synovia.Core.Kbf
{
    /// <summary>
    ///     Reads and parses KBF files and streams.
    /// </summary>
    public interface IKbfParser
    {
        /// <summary>
        /// fileName is passed along with the stream. Update files can yield several firmware
        /// images, while license files yield a single license.
        /// </summary>
        IEnumerable<IKbfDeviceFile> ParseDeviceFiles(Stream file, string fileName);

        IEnumerable<IKbfFirmware> ParseUpdateFile(Stream file, string fileName);

        IKbfLicenseFile ParseLicenseFile(Stream file, string fileName);
    }
}
