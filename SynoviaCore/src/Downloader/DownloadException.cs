/*
 * Exception subclass adding nothing to Exception; each constructor hands its arguments straight to
 * the base.
 */
using System;

namespace Synovia.Core.Downloader
{
    public class DownloadException : Exception
    {
        public DownloadException()
        {
        }

        public DownloadException(string message) : base(message)
        {
        }

        /// <summary>
        /// The wrapped exception keeps its own stack trace.
        /// </summary>
        public DownloadException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
