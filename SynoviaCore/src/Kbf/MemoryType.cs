/*
 * The memory a firmware image is written to; the values skip 3 and 4.
 */
namespace Synovia.Core.Kbf
{
    public enum MemoryType
    {
        InternalFlash = 0x1,
        SpiFlash = 0x2,
        GraphicsMemory = 0x5
    }
}
