/*
 * Gives the current UTC time as whole seconds since the Unix epoch, cast to an int.
 */
using System;

namespace Synovia.Core
{
    public static class Timestamp
    {
        /// <summary>
        /// Seconds since 1970-01-01 UTC.
        /// </summary>
        public static int CreateUnixTimestamp()
        {
            return (int) DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        }
    }
}
