/*
 * A feature to install: its file and license data as named streams, the install license, and the
 * functions and curves it grants, each with time-based variants. It also carries a license count
 * and a serial number.
 */
using System.Collections.Generic;
using System.IO;
using Synovia.Core.LicenseData;

namespace Synovia.Core.Features
{
    public interface IFeature
    {
        string FeatureFileName { get; }
        Stream FeatureData { get; }
        string LicenseFileName { get; }
        Stream LicenseData { get; }
        IFeatureInstallLicense InstallLicense { get; }
        uint FeatureId { get; }

        bool TimeBased { get; }
        IEnumerable<Function> Functions { get; }
        IEnumerable<Function> TimeFunctions { get; }
        IEnumerable<Curve> Curves { get; }
        IEnumerable<Curve> TimeCurves { get; }
        int LicenseCount { get; }

        string SerialNumber { get; }
    }
}
