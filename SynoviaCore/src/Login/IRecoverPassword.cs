/*
 * Requests password recovery for an email asynchronously, given a URL, client ID and connection
 * name, and reports success as a bool.
 */
using System.Threading.Tasks;

namespace Synovia.Core.Login
{
    public interface IRecoverPassword
    {
        Task<bool> Recover(string url, string clientId, string email, string connection);
    }
}
