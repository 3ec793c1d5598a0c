/*
 * Copies every descriptor and the data of an IKbfDeviceFile into a new KbfDeviceFile that
 * KbfWriter can serialise. Only the Data array reference is copied, so both objects see later
 * changes to that array.
 */
namespace Synovia.Core.Kbf
{
    public class KbfRecordFactory : IKbfRecordFactory
    {
        public KbfDeviceFile CreateDeviceRecord(IKbfDeviceFile file)
        {
            return new KbfDeviceFile
            {
                ProductFamily = file.ProductFamily,
                DeviceType = file.DeviceType,
                FileType = file.FileType,
                FileID = file.FileID,
                PriceClass = file.PriceClass,
                DataFormat = file.DataFormat,
                Name = file.Name,
                Version = file.Version,
                VersionInfo = file.VersionInfo,
                ItemCode = file.ItemCode,
                FileName = file.FileName,
                Data = file.Data
            };
        }
    }
}
