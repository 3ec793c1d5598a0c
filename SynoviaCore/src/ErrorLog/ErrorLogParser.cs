/*
 * Turns JSON responses into IError objects in two shapes. ParseErrorLog expects a "data" array of
 * objects, each holding a "deviceId" and an "errorLog" array, and returns the errors grouped by
 * device id. ParseActiveErrors expects "data" to be the error array itself and drops entries with
 * severity 0. Both reject a "result" status that starts with "ERROR", and both map each entry
 * through a private JSON class into the private Error class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Synovia.Core.ErrorLog
{
    public class ErrorLogParser : IErrorLogParser
    {
        /// <summary>
        /// Parses error log from JSON file
        /// </summary>
        /// <param name="json">Response content from <c>Http.DownloadStringAsync()</c></param>
        /// <exception cref="ErrorLogException">Thrown when JSON could not be parsed</exception>
        public IDictionary<string, IList<IError>> ParseErrorLog(string json)
        {
            var devicesErrors = new Dictionary<string, IList<IError>>();
            try
            {
                var result = JObject.Parse(json);
                var statusCode = result.Value<string>("result");
                if (statusCode.StartsWith("ERROR"))
                {
                    // This ErrorLogException is not a JsonException, so it passes the catch below
                    // unchanged; only Json.NET failures are wrapped.
                    throw new ErrorLogException("Server returned error: " + statusCode);
                }
                var data = result.Value<JArray>("data");
                if (data != null)
                {
                    foreach (var entry in data.Values<JObject>())
                    {
                        var deviceId = entry.Value<string>("deviceId");
                        var errorLog = entry.Value<JArray>("errorLog");
                        // An entry missing either field fails the whole log rather than being
                        // skipped.
                        if (deviceId != null && errorLog != null)
                        {
                            var errors = ParseErrorsFromJArray(errorLog,false);
                            if (errors != null)
                            {
                                // Each device id may appear only once. A repeated id makes
                                // Dictionary.Add throw ArgumentException, which is not wrapped.
                                devicesErrors.Add(deviceId, errors);
                            }                            
                        }
                        else
                        {
                            throw new ErrorLogException("Invalid object in \"data\" array");
                        }
                    }
                }
                else
                {
                    throw new ErrorLogException("JSON did not contain \"data\" array");
                }
            }
            catch (JsonException exception)
            {
                throw new ErrorLogException("Could not parse error log JSON", exception);
            }
            return devicesErrors;
        }

        public IList<IError> ParseActiveErrors(string json)
        {
            IList<IError> errors;
            try
            {
                var result = JObject.Parse(json);
                var statusCode = result.Value<string>("result");
                if (statusCode.StartsWith("ERROR"))
                {
                    throw new ErrorLogException("Server returned error: " + statusCode);
                }
                var data = result.Value<JArray>("data");
                if (data != null)
                {
                    // Here "data" holds the errors directly, without the per-device grouping of
                    // the error log.
                    errors = ParseErrorsFromJArray(data, true);
                }
                else
                {
                    throw new ErrorLogException("JSON did not contain \"data\" array");
                }
                
            }
            catch (JsonException exception)
            {
                throw new ErrorLogException("Could not parse error log JSON", exception);
            }
            // Entries whose severity converts from 0 are left out of the active list.
            return errors.Where(x => x.ErrorSeverity != 0).ToList();
        }

        /// <summary>
        /// One bad entry fails the whole array. Any exception from deserialising or from the
        /// parsing in the Error constructors is wrapped in ErrorLogException.
        /// </summary>
        private IList<IError> ParseErrorsFromJArray(JArray errorLogArray, bool activeErrors)
        {
            var errors = new List<IError>();
            foreach (var entry in errorLogArray.Values<JObject>())
            {
                try
                {
                    if (activeErrors)
                    {
                        // Each entry is written back to JSON text and deserialised again. Json.NET
                        // matches keys such as "errorNumber" to the properties by name.
                        var jsonError = JsonConvert.DeserializeObject<JsonActiveError>(entry.ToString());
                        errors.Add(new Error(jsonError));
                        
                    }
                    else
                    {
                        var jsonError = JsonConvert.DeserializeObject<JsonError>(entry.ToString());
                        errors.Add(new Error(jsonError));
                    }
                }
                catch (Exception exception)
                {
                    throw new ErrorLogException("Invalid entry in array", exception);
                }
                
            }
            return errors;
        }


        /// <summary>
        /// Numeric fields other than errorInfo are held as strings and converted in the Error
        /// constructor.
        /// </summary>
        private class JsonError
        {
            public string deviceId { get; set; }
            public string timestamp { get; set; }
            public string errorNumber { get; set; }
            public string errorPriority { get; set; }
            public string userId { get; set; }
            public int errorInfo { get; set; }
        }

        /// <summary>
        /// Differs from JsonError by carrying _subsystem and errorChecked in place of timestamp.
        /// </summary>
        private class JsonActiveError
        {
            public string _subsystem { get; set; }
            public string deviceId { get; set; }
            public string errorChecked { get; set; }
            public string errorNumber { get; set; }
            public string errorPriority { get; set; }
            public string userId { get; set; }
            public int errorInfo { get; set; }
        }

        private class Error : IError
        {
            public Error(JsonError jsonError)
            {
                // Int32.Parse throws on null or non-numeric text, such as a missing errorNumber.
                // The cast to ErrorSeverity keeps any integer, so priority "7" becomes 7 whether
                // or not the enum names that value.
                ErrorNumber = Int32.Parse(jsonError.errorNumber);
                ErrorSeverity = (ErrorSeverity)Int32.Parse(jsonError.errorPriority);
                ErrorInfo = jsonError.errorInfo;
                DeviceId = jsonError.deviceId;
                UserId = Int32.Parse(jsonError.userId);
                // DateTime.Parse reads the timestamp using the current culture.
                Timestamp = DateTime.Parse(jsonError.timestamp);
                // Log entries carry no subsystem, so "0" is used and ErrorChecked stays false.
                this.SubSystem = "0";
            }

            public Error(JsonActiveError jsonError)
            {
                ErrorNumber = Int32.Parse(jsonError.errorNumber);
                ErrorSeverity = (ErrorSeverity)Int32.Parse(jsonError.errorPriority);
                ErrorInfo = jsonError.errorInfo;
                DeviceId = jsonError.deviceId;
                UserId = Int32.Parse(jsonError.userId);
                // bool.Parse accepts only "true" or "false", in any letter case. An active error
                // has no timestamp, so Timestamp stays DateTime.MinValue.
                ErrorChecked = bool.Parse(jsonError.errorChecked);
                SubSystem = jsonError._subsystem;
            }

            public int ErrorNumber { get; }
            public int ErrorInfo { get; }
            public ErrorSeverity ErrorSeverity { get; }
            public string DeviceId { get; }
            public DateTime Timestamp { get; }
            public int UserId { get; }

            public bool ErrorChecked { get; }
            public string SubSystem { get; }
        }
    }
}
