using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Synovia.Core.ResponseParser
{
    /// <summary>
    /// Base of the parsers of the machine's JSON replies, which carry their outcome in "result".
    /// </summary>
    public abstract class ResponseParser
    {
        /// <summary>
        /// The reply's "result" text; a null, malformed or result-less reply throws
        /// ResponseParserException.
        /// </summary>
        protected string ParseResult(string response)
        {
            JToken result;
            try
            {
                result = JObject.Parse(response ?? throw new ArgumentNullException(nameof(response)))["result"];
            }
            catch (Exception exception) when (exception is JsonException || exception is ArgumentNullException)
            {
                throw new ResponseParserException("Reply is not a JSON object", exception);
            }
            if (result == null || result.Type == JTokenType.Null)
            {
                throw new ResponseParserException("Reply has no result", null);
            }
            return result.ToString();
        }
    }
}
