/*
 * Connects Common.Logging to Android LogCat: for each requested logger name the adapter creates a
 * LogCatLogger and passes it the adapter's LogName and display settings. Only the full constructor
 * sets LogName; with the other two constructors it stays unset unless it is assigned later.
 */
using Android.Util;
using Common.Logging;
using Common.Logging.Configuration;
using Common.Logging.Simple;

namespace Synovia.Core.Logging
{
    public class LogCatFactoryAdapter : AbstractSimpleLoggerFactoryAdapter
    {

        public string LogName { get; set; }

        public LogCatFactoryAdapter()
            : base(null)
        {
        }

        public LogCatFactoryAdapter(NameValueCollection properties)
            : base(properties)
        {
        }

        public LogCatFactoryAdapter(string logName, LogLevel level, bool showDateTime, bool showLogName, bool showLevel,
                                    string dateTimeFormat)
            : base(level, showDateTime, showLogName, showLevel, dateTimeFormat)
        {
            LogName = logName;
        }

        protected override ILog CreateLogger(string name, LogLevel level, bool showLevel, bool showDateTime, bool showLogName,
                                             string dateTimeFormat)
        {
            // LogName is read when each logger is created, so changing it later affects only
            // loggers created after the change.
            return new LogCatLogger(LogName, name, level, showLevel, showDateTime, showLogName, dateTimeFormat);
        }
    }
}
