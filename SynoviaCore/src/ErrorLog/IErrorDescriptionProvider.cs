/*
 * Looks up error descriptions by id and signals when the descriptions have been updated.
 */
using System;

namespace Synovia.Core.ErrorLog
{
    public interface IErrorDescriptionProvider
    {
        ErrorDescription GetErrorDescription(int errorId);

        event EventHandler<EventArgs> ErrorDescriptionsUpdated;
    }
}
