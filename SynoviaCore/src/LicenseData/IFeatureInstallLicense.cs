/*
 * Read-only view of a feature license. It adds byte function lists, uint curve lists and the
 * feature's ID, name and description to the shared UUID and serial number type.
 */
using System.Collections.Generic;

namespace Synovia.Core.LicenseData
{
    public interface IFeatureInstallLicense : IInstallLicenseBase
    {
        IEnumerable<byte> Functions     { get; }
        IEnumerable<byte> TimeFunctions { get; }
        IEnumerable<uint> Curves        { get; }
        IEnumerable<uint> TimeCurves    { get; }
        uint FeatureId                  { get; }
        string FeatureName              { get; }
        string Description              { get; }
    }
}
