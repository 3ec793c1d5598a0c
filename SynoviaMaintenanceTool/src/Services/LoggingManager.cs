/*
 * Switches the process-wide Common.Logging adapter between LogCat alone and LogCat plus an
 * appended log file, at Info or Debug. Each public method sets one of two flags and rebuilds the
 * adapter from both, so the calls work in any order.
 */
using System;
using System.IO;
using Common.Logging;
using Synovia.Core.Logging;
using Synovia.Core.Storage;

namespace Synovia.MaintenanceTool.Services
{
    /// <summary>
    /// Sets the LogCat logging level (debug when detailed, otherwise info) and whether the log is
    /// also written to a file in the app's files folder.
    /// </summary>
    public class LoggingManager : ILoggingManager
    {
        public const string LogName = "MaintenanceTool";

        private readonly IInternalStorage internalStorage;
        /// <summary>
        /// Starts at Info without a file, the same as the adapter MainActivity sets at start-up.
        /// </summary>
        private LogLevel level = LogLevel.Info;
        private bool toFile;

        public LoggingManager(IInternalStorage internalStorage)
        {
            this.internalStorage = internalStorage;
        }

        public string LogFile => Path.Combine(internalStorage.FilesDir, "maintenancetool.log");

        public void EnableFileLogging()
        {
            toFile = true;
            Apply();
        }

        public void DisableFileLogging()
        {
            toFile = false;
            Apply();
        }

        public void EnableDetailedLogging()
        {
            level = LogLevel.Debug;
            Apply();
        }

        public void DisableDetailedLogging()
        {
            level = LogLevel.Info;
            Apply();
        }

        private void Apply()
        {
            // Example: EnableDetailedLogging then EnableFileLogging leaves a file adapter at
            // Debug; a later DisableFileLogging goes back to LogCat only, still at Debug.
            LogManager.Adapter = toFile
                ? new FileLogCatFactoryAdapter(LogFile, level)
                : new LogCatFactoryAdapter(LogName, level, false, true, false, null);
        }

        /// <summary>
        /// Writes to LogCat and appends each line to the log file.
        /// </summary>
        private class FileLogCatFactoryAdapter : LogCatFactoryAdapter
        {
            private readonly string file;

            public FileLogCatFactoryAdapter(string file, LogLevel level) : base(LoggingManager.LogName, level, false, true, false, null)
            {
                this.file = file;
            }

            protected override ILog CreateLogger(string name, LogLevel level, bool showLevel, bool showDateTime, bool showLogName,
                string dateTimeFormat)
            {
                // The display arguments are not used; every logger writes to the same file.
                return new FileLogCatLogger(file, name, level);
            }
        }

        private class FileLogCatLogger : LogCatLogger
        {
            /// <summary>
            /// Static, so all loggers share one lock and their lines do not interleave within the
            /// file.
            /// </summary>
            private static readonly object FileLock = new object();
            private readonly string file;

            public FileLogCatLogger(string file, string name, LogLevel level) : base(LoggingManager.LogName, name, level, true, true, true, null)
            {
                this.file = file;
            }

            protected override void WriteInternal(LogLevel level, object message, Exception exception)
            {
                // LogCat gets the message first; then one line goes to the file with a millisecond
                // timestamp, level, logger name, message and, if any, the exception after a space.
                base.WriteInternal(level, message, exception);
                lock (FileLock)
                {
                    File.AppendAllText(file, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {level} {Name}: {message}{(exception == null ? "" : " " + exception)}\n");
                }
            }
        }
    }
}
