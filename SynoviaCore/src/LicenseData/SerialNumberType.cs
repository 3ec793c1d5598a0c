/*
 * Serial number kinds as bytes: 0 is WeldingMachine and 1 is MaintenanceTool.
 */
namespace Synovia.Core.LicenseData
{
    public enum SerialNumberType : byte
    {
        WeldingMachine = 0x00,
        MaintenanceTool = 0x01
    }
}
