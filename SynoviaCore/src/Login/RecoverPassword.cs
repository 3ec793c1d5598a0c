/*
 * Sends the client id, e-mail and connection as one JSON object to the given URL through the HTTP
 * operations, and turns the outcome into a boolean.
 */
using System.Threading;
using System.Threading.Tasks;
using Common.Logging;
using Newtonsoft.Json.Linq;
using Synovia.Core.Http;

namespace Synovia.Core.Login
{
    /// <summary>
    /// Asks the sign-in service to send a password reset e-mail.
    /// </summary>
    public class RecoverPassword : IRecoverPassword
    {
        private static readonly ILog Log = LogManager.GetLogger<RecoverPassword>();

        private readonly IHttpOperations httpOperations;

        public RecoverPassword(IHttpOperations httpOperations)
        {
            this.httpOperations = httpOperations;
        }

        public async Task<bool> Recover(string url, string clientId, string email, string connection)
        {
            var body = new JObject { ["client_id"] = clientId, ["email"] = email, ["connection"] = connection };
            // Only HttpException becomes false. Any other exception faults the returned task
            // instead.
            try
            {
                await httpOperations.UploadJsonAsync(url, body.ToString(), CancellationToken.None).ConfigureAwait(false);
                return true;
            }
            catch (HttpException exception)
            {
                Log.Warn($"Password recovery failed: {exception.Message}");
                return false;
            }
        }
    }
}
