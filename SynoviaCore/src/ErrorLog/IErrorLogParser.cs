using System.Collections.Generic;

namespace Synovia.Core.ErrorLog
{
    /// <summary>
    /// Parsers error logs and active error JSON data.
    /// </summary>
    public interface IErrorLogParser
    {
        /// <summary>
        /// Parse error log data.
        /// </summary>
        /// <param name="json">JSON data as returned by the /group/KET_device_id/errorlog.</param>
        /// <returns>
        /// A Dictionary containing device IDs as keys. Each list item is a separate log file.
        /// Thus logs may be split into multiple "files".
        /// </returns>
        IDictionary<string, IList<IError>> ParseErrorLog(string json);

        /// <summary>
        /// Parse an active error log.
        /// </summary>
        /// <param name="json">JSON data as returned by the "actives" call.</param>
        /// <returns>List of errors.</returns>
        IList<IError> ParseActiveErrors(string json);
    }
}
