/*
 * Defines the kinds of login error and a login view model contract. The view model takes
 * credentials through settable properties and reports attempts, successes and failures through
 * separate events.
 */
using System;

namespace Synovia.MaintenanceTool.ViewModels
{
    public enum LoginError
    {
        NoError,
        LoginFailed,
        NoInternetAccess,
        NoAccessPrivilege
    }

    public interface ILoginViewModel
    {
        event EventHandler<EventArgs> LoginAttempted;
        event EventHandler<EventArgs> LoginSuccessful;
        event EventHandler<EventArgs> LoginFailed;

        string Username { get; set; }
        string Password { get; set; }
    }
}
