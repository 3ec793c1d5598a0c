/*
 * Record identifiers as ushort values, listed out of numeric order. Eof is 0xFFFF, the largest
 * ushort.
 */
namespace Synovia.Core.Kbf
{
    public enum RecordId : ushort
    {
        Bof        = 0x200,
        DeviceFile = 15,
        Eof        = 0xFFFF,
        Firmware   = 12,
        License    = 13,
        Tasklist   = 14
    }
}
