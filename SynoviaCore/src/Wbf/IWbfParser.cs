/*
 * Parses a WBF stream into a sequence of WbfRecord values. WbfIdSysData numbers the system data
 * fields that IWbfDeviceInfo exposes as properties.
 */
using System.Collections.Generic;
using System.IO;

namespace Synovia.Core.Wbf
{
    public enum WbfIdSysData
    { 
        /// <summary>
        /// Unknown is 0, the default value. The fifteen named fields run from 1 to 15 with no gaps,
        /// in the same order as the IWbfDeviceInfo properties. Casting any other integer gives an
        /// unnamed value rather than Unknown.
        /// </summary>
        Unknown             = 0,
        DeviceNumber        = 1,
        SubSystemNumber     = 2,
        FamilyName          = 3,
        DeviceName          = 4,
        BootSwVersion       = 5,
        SystemSwVersion     = 6,
        ApplSwVersion1      = 7,
        ApplSwVersion2      = 8,
        SerialNumber        = 9,
        SwItemNumber        = 10,
        ProdTimeAndDate     = 11,
        ModifTimeAndDate    = 12,
        ModifierInitials    = 13,
        FrameSerialNumber   = 14,
        BluetoothAddress    = 15
    }
    public interface IWbfParser
    {
        /// <summary>
        /// Takes an open Stream rather than a file path and returns the records as an IEnumerable
        /// of WbfRecord.
        /// </summary>
        IEnumerable<WbfRecord> Parse(Stream wbfFile);
    }
}
