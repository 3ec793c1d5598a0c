using System;

namespace Synovia.Core.Http
{
    /// <summary>
    /// How far a stream has been read or written.
    /// </summary>
    public class ProgressStreamReportEventArgs : EventArgs
    {
        public ProgressStreamReportEventArgs(long streamPosition, long streamLength)
        {
            StreamPosition = streamPosition;
            StreamLength = streamLength;
        }

        public long StreamPosition { get; }

        public long StreamLength { get; }
    }
}
