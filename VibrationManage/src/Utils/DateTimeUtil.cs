using System;

namespace VibrationManage.Utils
{
    /// <summary>
    /// Timestamps are milliseconds since 1970-01-01 UTC.
    /// </summary>
    public static class DateTimeUtil
    {
        private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// Takes a local time.
        /// </summary>
        public static long GetTimestamp(DateTime time)
        {
            return (long)(time.ToUniversalTime() - Epoch).TotalMilliseconds;
        }

        /// <summary>
        /// Takes the time as UTC, whatever its Kind.
        /// </summary>
        public static long GetUTCTimestamp(DateTime time)
        {
            return (long)(DateTime.SpecifyKind(time, DateTimeKind.Utc) - Epoch).TotalMilliseconds;
        }

        /// <summary>
        /// Gives the local time.
        /// </summary>
        public static DateTime GetDateTime(long timestamp)
        {
            return Epoch.AddMilliseconds(timestamp).ToLocalTime();
        }
    }
}
