/*
 * Data format codes stored as one byte and numbered from 0 to 15 (0xf) with no gaps; the three
 * license formats are versions 1, 2 and 3.
 */
namespace Synovia.Core.Kbf
{
    public enum DataFormat : byte
    {
        Binary = 0x0,
        MotorolaSRecord = 0x1,
        IntelHex = 0x2,
        SynoviaLicenseV1 = 0x3,
        SynoviaLicenseV2 = 0x4,
        SynoviaMemoryStickTaskList = 0x5,
        SynoviaKettuTaskList = 0x6,
        KePD = 0x7,
        Hex = 0x8,
        AsciiText = 0x9,
        UnicodeText = 0xa,
        Eep = 0xb,
        MotorolaIdFile = 0xc,
        DataGunDeviceInformationStructure = 0xd,
        CompressedFileSystem = 0xe,
        SynoviaLicenseV3 = 0xf
    }
}
