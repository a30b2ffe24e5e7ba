using System;
namespace UsbLogger.Utils
{
    /// <summary>
    /// Timestamps in milliseconds since 1970-01-01 00:00, taken from the clock value as it stands:
    /// no conversion between local time and UTC is made either way.
    /// </summary>
    public static class DateTimeUtil
    {
        private static readonly DateTime Epoch = new DateTime(1970, 1, 1);

        public static long GetTimestamp(DateTime time)
        {
            return (time.Ticks - Epoch.Ticks) / TimeSpan.TicksPerMillisecond;
        }

        public static DateTime GetDateTime(long timestamp)
        {
            return new DateTime(Epoch.Ticks + timestamp * TimeSpan.TicksPerMillisecond);
        }
    }
}
