/*
 * Transport that raises challenges, sends the response and signals when the response has gone out.
 */
using System;
using System.Threading.Tasks;

namespace Synovia.Core.Authentication
{
    public interface IAuthenticationInterface
    {
        Task SendAuthenticationResponse(AuthenticationResponse response);
        event EventHandler<AuthenticationChallengeReceivedEventArgs> AuthenticationChallengeReceived;
        event EventHandler<EventArgs> AuthenticationResponseSent;
    }
}
