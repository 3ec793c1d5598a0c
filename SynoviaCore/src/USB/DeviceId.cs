namespace Synovia.Core.USB
{
    /// <summary>
    /// Node ids of the on-board receivers that can be addressed over the USB accessory link.
    /// </summary>
    public enum DeviceId : ushort
    {
        HemiRf = 0x109,
        HemiUsbTwoMc = 0x10A,
        HemiBt = 0x10B,
        HemiCurrent = 0x10C
    }
}
