/*
 * Bridges Common.Logging to Android's log. The Common.Logging base class calls WriteInternal,
 * which puts the logger name before the message, adds the exception's text on a new line when
 * there is one, and picks the Android call that matches the level.
 */
using System;
using Common.Logging;
using Common.Logging.Simple;

namespace Synovia.Core.Logging
{
    /// <summary>
    /// Writes Common.Logging messages to LogCat under the adapter's tag.
    /// </summary>
    public class LogCatLogger : AbstractSimpleLogger
    {
        private readonly string tag;

        public LogCatLogger(string tag, string logName, LogLevel logLevel, bool showLevel, bool showDateTime,
                            bool showLogName, string dateTimeFormat)
            : base(logName, logLevel, showLevel, showDateTime, showLogName, dateTimeFormat)
        {
            // A null tag falls back to the logger name, so entries always carry some tag.
            this.tag = tag ?? logName;
        }

        protected override void WriteInternal(LogLevel level, object message, Exception exception)
        {
            string text = exception == null ? $"{Name}: {message}" : $"{Name}: {message}\n{exception}";
            // Levels without their own case, such as Fatal, fall to Error; for example, a Fatal
            // message "x" from logger "Net" is written as "Net: x" at error priority.
            switch (level)
            {
                case LogLevel.Trace:
                    Android.Util.Log.Verbose(tag, text);
                    break;
                case LogLevel.Debug:
                    Android.Util.Log.Debug(tag, text);
                    break;
                case LogLevel.Info:
                    Android.Util.Log.Info(tag, text);
                    break;
                case LogLevel.Warn:
                    Android.Util.Log.Warn(tag, text);
                    break;
                default:
                    Android.Util.Log.Error(tag, text);
                    break;
            }
        }
    }
}
