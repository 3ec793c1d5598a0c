/*
 * Carries a parsed challenge together with the semaphore that the handling agent releases once the
 * response has been sent or the send has failed.
 */
using System;
using System.Threading;

namespace Synovia.Core.Authentication
{
    public class AuthenticationChallengeReceivedEventArgs : EventArgs
    {
        public AuthenticationChallenge Challenge { get; private set; }
        public SemaphoreSlim Mutex { get; private set; }

        public AuthenticationChallengeReceivedEventArgs(AuthenticationChallenge challenge, SemaphoreSlim mutex)
        {
            Challenge = challenge;
            Mutex = mutex;
        }
    }
}
