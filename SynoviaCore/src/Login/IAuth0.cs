/*
 * Login service contract. Login takes a SemaphoreSlim supplied by the caller. GetIdToken returns
 * the token asynchronously, GetUserProfile returns the profile as a Json.NET JObject, and
 * RefreshTokenExpired signals that the refresh token has expired.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Synovia.Core.Login
{
    public interface IAuth0
    {
        bool IsConnectionAlive();
        void Login(string username, string password, SemaphoreSlim loginAttempt);
        void Recover(string username);
        Task<string> GetIdToken();

        JObject GetUserProfile();

        event EventHandler<EventArgs> RefreshTokenExpired;
    }
}
