/*
 * Helpers of the company's server client for values the servers send.
 */
using System;

namespace LibServerClient.Extensions
{
    public static class TimestampExtensions
    {
        /// <summary>
        /// Turns seconds since 1970-01-01 UTC, as the servers send dates, into a UTC DateTime.
        /// </summary>
        public static DateTime FromUnixTimestamp(this long timestamp)
        {
            return DateTimeOffset.FromUnixTimeSeconds(timestamp).UtcDateTime;
        }
    }
}
