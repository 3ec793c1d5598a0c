/*
 * Provides the GUID that identifies the application.
 */
using System;

namespace Synovia.Core.IoT
{
    public interface IIdentity
    {
        Guid ApplicationGuid { get; }
    }
}
