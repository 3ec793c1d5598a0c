namespace Synovia.Core.DeviceInfo
{
    /// <summary>
    /// The underlying type is byte and the values are not contiguous. Cast raw bus values through
    /// this enum and map anything unrecognized to Unknown (255).
    /// </summary>
    public enum HemiDeviceType : byte
    {
        /// <summary>
        ///     Power source.
        /// </summary>
        PowerSource = 1,

        /// <summary>
        ///     Robot interface.
        /// </summary>
        RobotInterface = 2,

        /// <summary>
        ///     Digital lineage interface.
        /// </summary>
        Dli = 4,

        /// <summary>
        ///     CSB Parameter configurations.
        /// </summary>
        ConfigurationDevice = 5,

        /// <summary>
        ///     Water cooler.
        /// </summary>
        WaterCooler = 6,

        /// <summary>
        ///     Wire feeder.
        /// </summary>
        WireFeeder = 7,

        /// <summary>
        ///     Welding GUI.
        /// </summary>
        WeldingPanel = 8,

        /// <summary>
        ///     Wire drive motor.
        /// </summary>
        SubFeeder = 9,

        /// <summary>
        ///     Water (cooler) motor.
        /// </summary>
        SubCooler = 10,

        /// <summary>
        ///     LRS RS485 and speedmeter.
        /// </summary>
        DataCollectionDevice = 11,

        /// <summary>
        ///     Compact welding device.
        /// </summary>
        CompactDevice = 16,

        /// <summary>
        ///     Database usb string nodes.
        /// </summary>
        Database = 20,

        /// <summary>
        ///     Connectivity device. (Only and always one target when connected, address = 0).
        /// </summary>
        ConnectivityDevice = 21,

        /// <summary>
        ///     Parameter configurations, but no PS interface. (Nova)
        /// </summary>
        SetupPanel = 23,

        /// <summary>
        ///     Bus connected remote control.
        /// </summary>
        BusRemoteControl = 24,

        /// <summary>
        ///     Wireless remote control.
        /// </summary>
        WirelessRemoteControl = 25,

        /// <summary>
        ///     File system.
        /// </summary>
        FileSystem = 31,

        /// <summary>
        ///     Connectivity device or setup panel. (Address inconsistence, do not use).
        /// </summary>
        ConnectivityDeviceOrSetupPanel = 29,

        /// <summary>
        ///     Remote control for wire gun functionalities (calibration).
        /// </summary>
        GunRemoteControl = 32,

        /// <summary>
        /// Membrane panel
        /// </summary>
        MembranePanel = 34,

        /// <summary>
        /// Graphic panel
        /// </summary>
        GraphicEmbeddedPanel = 35,

        /// <summary>
        /// Device types of the ICT's supported list and the update order, on byte values the bus
        /// codes above leave free.
        /// </summary>
        MasterUi = 40,
        AutomationPlatform = 41,
        MultiProcessPlatform = 42,
        RobotAdapterIpi = 43,
        WirefeederArrayPlatform = 44,
        SmartWirefeederArray = 45,
        WirefeederArrayIpi = 46,
        WirefeederArrayUi = 47,
        MultiCharger = 48,
        PowerSourceMasterMode = 49,
        SmartPowerSource = 50,
        AutomationPlatformIpi = 51,
        AutomationPlatformPs = 52,
        JouleMeter = 53,
        WcpIpi = 54,
        JouleMeterArray = 55,
        MpuPs = 56,
        SmartPowerSource3 = 57,
        Hemi = 60,
        HemiTouch = 61,
        XR_PS_CI = 62,
        Legacy_19pin = 63,
        XTRA = 64,
        SFX = 65,
        XTRACom = 66,
        MIGCool12 = 67,
        MIGFeed20 = 68,
        MIGMapping = 69,
        MIGCool20 = 70,
        HemiWireFeeder = 71,
        FS_CI = 72,
        X_PS_CI = 73,
        CoolSFX = 74,
        CoolArcSFX = 75,
        Legacy_3pin = 76,
        HemiWire2F = 77,

        /// <summary>
        /// The radio receiver that answers on the USB accessory link.
        /// </summary>
        Receiver = 80,

        /// <summary>
        /// Unknown device
        /// </summary>
        Unknown = 255
    }
}
