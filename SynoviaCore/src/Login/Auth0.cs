/*
 * Keeps the app's sign-in session with the configured service. Login posts a password grant in the
 * background, stores the encrypted refresh token, reads the profile and only then releases the
 * caller's semaphore. GetIdToken serves the cached id token until it expires and otherwise renews
 * it with the stored refresh token. RequestTokensAsync is the only writer of idToken,
 * idTokenExpires and refused, and GetIdToken reads refused right after it returns to tell an error
 * answer from an unreachable service. The constructor sets up encryption first, because Encrypt
 * and Decrypt need the key.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Common.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Synovia.Core.Storage;
using Synovia.Core.Tasks;

namespace Synovia.Core.Login
{
    /// <summary>
    /// The app's client of the sign-in service at SettingsKey.SignInUrl: password sign-in and
    /// token renewal at /oauth/token, the profile at /userinfo, password recovery at
    /// /dbconnections/change_password. The refresh token is kept encrypted in the settings.
    /// </summary>
    public class Auth0 : IAuth0
    {
        private const string ClientId = "MobileMaintenance";
        private const string Connection = "Username-Password-Authentication";

        private static readonly ILog Log = LogManager.GetLogger<Auth0>();
        /// <summary>
        /// One HttpClient is shared by all instances and calls. Its 15-second timeout surfaces as
        /// TaskCanceledException, which both request methods treat as the service not being
        /// reached.
        /// </summary>
        private static readonly HttpClient Client = new HttpClient { Timeout = TimeSpan.FromSeconds(15) };

        private readonly ISettingsStorage settingsStorage;
        private readonly ICryptographyUtility cryptographyUtility;
        private readonly IRecoverPassword recoverPassword;
        private readonly ILoginUtility loginUtility;
        private string idToken;
        private DateTime idTokenExpires;
        private JObject userProfile;
        /// <summary>
        /// True only when the last token request got an answer with an error status; GetIdToken
        /// uses it to decide whether to end the session.
        /// </summary>
        private bool refused;

        public Auth0(ISettingsStorage settingsStorage, ICryptographyUtility cryptographyUtility, IRecoverPassword recoverPassword,
            ILoginUtility loginUtility)
        {
            this.settingsStorage = settingsStorage;
            this.cryptographyUtility = cryptographyUtility;
            this.recoverPassword = recoverPassword;
            this.loginUtility = loginUtility;
            cryptographyUtility.SetUpEncryption(settingsStorage);
        }

        public event EventHandler<EventArgs> RefreshTokenExpired;

        /// <summary>
        /// Read again on each use, so a changed setting applies to the next request. Trimming keeps
        /// joins single-slashed: a stored value ending in "/" plus "/userinfo" would otherwise give
        /// "//userinfo".
        /// </summary>
        private string BaseUrl => settingsStorage.GetValue(SettingsKey.SignInUrl, string.Empty).TrimEnd('/');

        /// <summary>
        /// Whether the sign-in service can be reached.
        /// </summary>
        public bool IsConnectionAlive()
        {
            try
            {
                // An empty or malformed setting throws UriFormatException here, which yields
                // false. A URL without a port uses its scheme's default port.
                var uri = new Uri(BaseUrl);
                using (var client = new TcpClient())
                {
                    // Wait returns false when the connect takes longer than three seconds. A
                    // refused connection faults the task and arrives as AggregateException.
                    return client.ConnectAsync(uri.Host, uri.Port).Wait(TimeSpan.FromSeconds(3)) && client.Connected;
                }
            }
            catch (Exception exception) when (exception is UriFormatException || exception is AggregateException || exception is SocketException)
            {
                return false;
            }
        }

        /// <summary>
        /// Signs in in the background; the semaphore is released only when the service accepted
        /// the user and the profile was read.
        /// </summary>
        public void Login(string username, string password, SemaphoreSlim loginAttempt)
        {
            // Returns at once. On a refusal, an unreachable service or an unread profile, the
            // semaphore is never released, so an unbounded wait on it would not return.
            LoginAsync(username, password, loginAttempt).Forget();
        }

        private async Task LoginAsync(string username, string password, SemaphoreSlim loginAttempt)
        {
            var tokens = await RequestTokensAsync(new JObject
            {
                ["grant_type"] = "password", ["username"] = username, ["password"] = password,
                ["client_id"] = ClientId, ["scope"] = "openid profile offline_access"
            }).ConfigureAwait(false);
            if (tokens == null)
            {
                return;
            }
            // The token is stored before the profile is read, so it is kept even when /userinfo
            // fails and the semaphore stays held.
            settingsStorage.SetValue(SettingsKey.RefreshToken, cryptographyUtility.Encrypt((string) tokens["refresh_token"]));
            userProfile = await GetAsync("/userinfo", (string) tokens["access_token"]).ConfigureAwait(false);
            if (userProfile != null)
            {
                loginAttempt.Release();
            }
        }

        public void Recover(string username)
        {
            // The returned success flag is not awaited, so the caller learns nothing of the
            // outcome.
            recoverPassword.Recover(BaseUrl + "/dbconnections/change_password", ClientId, username, Connection).Forget();
        }

        /// <summary>
        /// The current id token, renewed with the refresh token when it has expired. A refused
        /// renewal ends the session: the usage rights go and RefreshTokenExpired is raised. A service
        /// that is not reached leaves the session as it is.
        /// </summary>
        public async Task<string> GetIdToken()
        {
            // The cached token is still valid; for example, expires_in 3600 keeps it for an hour
            // after it was issued.
            if (idToken != null && DateTime.UtcNow < idTokenExpires)
            {
                return idToken;
            }
            string refreshToken = settingsStorage.GetValue(SettingsKey.RefreshToken, null);
            var tokens = refreshToken == null ? null : await RequestTokensAsync(new JObject
            {
                ["grant_type"] = "refresh_token", ["client_id"] = ClientId, ["refresh_token"] = cryptographyUtility.Decrypt(refreshToken)
            }).ConfigureAwait(false);
            // The session ends when there was nothing to renew with or the service answered with
            // an error. A timeout or network failure leaves refused false and keeps the stored
            // token for a later try.
            if (tokens == null && (refreshToken == null || refused))
            {
                Log.Info("The session could not be renewed");
                settingsStorage.RemoveValue(SettingsKey.RefreshToken);
                loginUtility.RemoveUsagePrivileges();
                RefreshTokenExpired?.Invoke(this, EventArgs.Empty);
            }
            // After any failed request this is null, because RequestTokensAsync clears idToken
            // before sending.
            return idToken;
        }

        public JObject GetUserProfile()
        {
            return userProfile;
        }

        /// <summary>
        /// Posts to the token endpoint; null when refused or not answered.
        /// </summary>
        private async Task<JObject> RequestTokensAsync(JObject request)
        {
            idToken = null;
            refused = false;
            try
            {
                using (var response = await Client.PostAsync(BaseUrl + "/oauth/token",
                    new StringContent(request.ToString(), Encoding.UTF8, "application/json")).ConfigureAwait(false))
                {
                    string body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    if (!response.IsSuccessStatusCode)
                    {
                        Log.Info($"Sign-in refused: {(int) response.StatusCode} {body}");
                        refused = true;
                        return null;
                    }
                    var tokens = JObject.Parse(body);
                    idToken = (string) tokens["id_token"];
                    // A missing expires_in counts as zero, so the token is expired at once and the
                    // next GetIdToken renews it.
                    idTokenExpires = DateTime.UtcNow.AddSeconds((int?) tokens["expires_in"] ?? 0);
                    return tokens;
                }
            }
            catch (Exception exception) when (exception is HttpRequestException || exception is TaskCanceledException ||
                                              exception is JsonException || exception is InvalidOperationException)
            {
                Log.Warn($"Sign-in service not reached: {exception.Message}");
                return null;
            }
        }

        /// <summary>
        /// Sends a GET with the bearer token and parses the JSON reply. An error status, network
        /// failure, timeout or unparseable body gives null.
        /// </summary>
        private async Task<JObject> GetAsync(string path, string accessToken)
        {
            try
            {
                var request = new HttpRequestMessage(HttpMethod.Get, BaseUrl + path);
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
                using (var response = await Client.SendAsync(request).ConfigureAwait(false))
                {
                    return response.IsSuccessStatusCode ? JObject.Parse(await response.Content.ReadAsStringAsync().ConfigureAwait(false)) : null;
                }
            }
            catch (Exception exception) when (exception is HttpRequestException || exception is TaskCanceledException || exception is JsonException)
            {
                Log.Warn($"Profile not read: {exception.Message}");
                return null;
            }
        }
    }
}
