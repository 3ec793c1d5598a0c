/*
 * File type codes stored as one byte. Plain types use 0 to 9, logs sit at 0x31 and 0x32, license
 * status entries at 0x71 to 0x73, and welding programs at 0x80.
 */
namespace Synovia.Core.Kbf
{
    public enum FileType : byte
    {
        General = 0x0,
        SystemInformation = 0x1,
        Calibration = 0x2,
        Log = 0x3,
        MemoryChannel = 0x4,
        Settings = 0x5,
        Language = 0x6,
        License = 0x7,
        WeldingProgramCollection = 0x8,
        TimeLicense = 0x9,
        ErrorLog = 0x31,
        EventLog = 0x32,
        LicenseStatus = 0x71,
        LicenseSerialNumber = 0x72,
        TimeBasedLicenseStatus = 0x73,
        WeldingProgram = 0x80
    }
}
