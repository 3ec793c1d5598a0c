/*
 * Device type codes stored as one byte. Values run from 0 to 0x11 with no gaps, then jump to 34
 * and 35 for the membrane and graphic panels, the same numbers HemiDeviceType uses for those
 * panels.
 */
namespace Synovia.Core.Kbf
{
    public enum DeviceType : byte
    {
        Generic = 0x0,
        PowerSourceUnit = 0x1,
        RobotInterface = 0x2,
        WeldGui = 0x3,
        Programmer = 0x4,
        Configurator = 0x5,
        Water = 0x6,
        MigTig = 0x7,
        WeldingPanel = 0x8,
        IntermediateFeeder = 0x9,
        FieldWater = 0xa,
        DataCollector = 0xb,
        ConfigurationPanel = 0xc,
        DetectorCircuit = 0xd,
        RemoteControl = 0xe,
        WeldingTransport = 0xf,
        Compact = 0x10,
        ArcSensor = 0x11,
        MembranePanel = 34,
        GraphicEmbeddedPanel = 35
    }
}
