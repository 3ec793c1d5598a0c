namespace Synovia.MaintenanceTool.DataStore
{
    /// <summary>
    /// One item of a data store order: its package, its licence and release notes.
    /// </summary>
    public abstract class OrderItem
    {
        public string Name { get; set; }

        public string PackageUrl { get; set; }

        public string LicenseUrl { get; set; }

        public string ReleaseNotes { get; set; }
    }

    public class FeatureOrderItem : OrderItem
    {
    }

    public class FirmwareOrderItem : OrderItem
    {
    }
}
