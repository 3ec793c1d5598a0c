/*
 * Holds the members shared by both install license kinds: a Guid identity and the serial number
 * type.
 */
using System;

namespace Synovia.Core.LicenseData
{
    public interface IInstallLicenseBase
    {
        Guid Uuid { get; }
        SerialNumberType SerialNumberType { get; }
    }
}
