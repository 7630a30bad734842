/*
 * Converts between DateTime tick counts and milliseconds since the Unix epoch, sharing one epoch
 * offset that the static constructor computes before either conversion runs.
 */
namespace DataAccess
{
    using System;

    internal sealed class UnixTime
    {
        private static long unixEpochMilliseconds;

        static UnixTime()
        {
            QueryNormalizer2.RegisterResourceResolver();
            DateTime time = new DateTime(1970, 1, 1);
            DateTime time2 = new DateTime(1, 1, 1);
            TimeSpan span = time.Subtract(time2);
            // The span from year 1 to the epoch goes through ComputeTickKey, and dividing by 10000
            // ticks per millisecond stores the offset in milliseconds.
            unixEpochMilliseconds = WrapperEntity.ComputeTickKey(ref span, 'B', 46) / 10000L;
        }

        public static long TicksToUnixMs(long ticks)
        {
            DateTime time = new DateTime(ticks);
            // Converting to UTC first means local-time inputs give UTC-based milliseconds.
            time = time.ToUniversalTime();
            return time.Ticks / 10000L - unixEpochMilliseconds;
        }

        public static long UnixMsToTicks(long milliseconds)
        {
            // Adds the offset back and scales to ticks, so sub-millisecond precision is not
            // restored.
            DateTime time = new DateTime((milliseconds + unixEpochMilliseconds) * 10000L);
            time = nsoftware.IPWorksEncrypt.DefaultEJWEEvents.ConvertToLocalTime(ref time, 983, 1022);
            return time.Ticks;
        }
    }
}
