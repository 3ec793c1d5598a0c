/*
 * Records installed licenses by Guid and answers whether a given Guid has been recorded.
 */
using System;

namespace Synovia.Core.Storage
{
    public interface IInstalledLicensesStorage
    {
        void MarkLicenseInstalled(Guid guid);
        bool IsLicenseInstalled(Guid guid);
    }
}
