/*
 * Answers authentication challenges raised by an IAuthenticationInterface. Each challenge event
 * produces a response built from that challenge, and the response is sent back through the same
 * interface. The semaphore that came with the challenge is released in one of two ways: when the
 * interface raises its response-sent event, or here when sending throws.
 */
using System;
using System.Threading;
using Common.Logging;

namespace Synovia.Core.Authentication
{
    public class AuthenticationAgent
    {

        private readonly IAuthenticationInterface authenticationInterface;
        private readonly ILog log = LogManager.GetLogger<AuthenticationAgent>();
        /// <summary>
        /// Set by each challenge and released by the response-sent handler. A later challenge
        /// overwrites it.
        /// </summary>
        private SemaphoreSlim mutex;

        public AuthenticationAgent(IAuthenticationInterface authenticationInterface)
        {
            this.authenticationInterface = authenticationInterface;
            authenticationInterface.AuthenticationChallengeReceived +=
                OnAuthenticationChallengeReceived;
            authenticationInterface.AuthenticationResponseSent += OnAuthenticationResponseSent;
        }

        private async void OnAuthenticationChallengeReceived(object sender, AuthenticationChallengeReceivedEventArgs e)
        {
            log.Debug("Authentication challenge received");
            var response = AuthenticationResponse.CreateResponse(e.Challenge);
            // Stored before sending, because the response-sent event can fire while the send is
            // still awaited and reads this field.
            mutex = e.Mutex;

            try
            {
                log.Debug("Send authentication response..");
                await authenticationInterface.SendAuthenticationResponse(response);
            }
            catch (Exception)
            {
                log.Error("Failed to send authentication response");
                // Releases the waiting caller on a failed send too, so it does not wait for good.
                e.Mutex.Release();
            }
        }

        private void OnAuthenticationResponseSent(object sender, EventArgs e)
        {
            log.Debug("Release lock..");
            mutex.Release();
        }
    }
}
