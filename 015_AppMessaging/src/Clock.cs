using System;

namespace App.Messaging
{
    /// <summary>
    /// The current time in milliseconds since 1970 (UTC).
    /// </summary>
    internal static class Clock
    {
        private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public static long CurrentTimeMillis()
        {
            return (DateTime.UtcNow.Ticks - Epoch.Ticks) / TimeSpan.TicksPerMillisecond;
        }
    }
}
