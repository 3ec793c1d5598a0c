/*
 * Fetches the error logs of the given device ids as one list.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Synovia.Core.ErrorLog
{
    public interface IErrorLogProvider
    {
        Task<IList<IError>> GetErrorLogAsync(IEnumerable<string> deviceIds);
    }
}
