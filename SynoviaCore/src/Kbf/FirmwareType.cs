/*
 * The kind of programming interface a firmware image targets.
 */
namespace Synovia.Core.Kbf
{
    public enum FirmwareType
    {
        UcProgrammingInterface = 0x1,
        SynoviaProgrammingInterface = 0x2
    }
}
