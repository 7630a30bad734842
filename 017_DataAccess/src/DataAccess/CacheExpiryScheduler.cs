/*
 * Removes expired entries from a query cache on a timer: once started, each tick goes through the
 * cache's keys and invalidates every key whose watcher reports that it has expired, and stopping
 * disposes the timer.
 */
namespace DataAccess
{
    using System.Threading;

    internal sealed class CacheExpiryScheduler
    {
        private MelmeTro.core.SimpleQueryCache cache;
        private Timer timer = null;

        public CacheExpiryScheduler(MelmeTro.core.SimpleQueryCache queryCache)
        {
            cache = queryCache;
        }

        public void StartExpiryTimer()
        {
            // A second start while running keeps the existing timer.
            if (timer == null)
            {
                // Due time 0 runs the first scan at once, then every 15000 ms.
                timer = new Timer(new TimerCallback(OnTimer), null, 0, 15000);
            }
        }

        private void InvalidateExpired()
        {
            object[] keys = cache.Keys();
            for (int i = 0; i < keys.Length; i++)
            {
                object key = keys[i];
                object watcher = cache.GetWatcher(key as string);
                // Keys without a watcher are never invalidated here.
                if (watcher != null && (watcher as MelmeTro.core.CacheWatcher).HasExpired())
                {
                    cache.Invalidate(key as string);
                }
            }
        }

        public void StopExpiryTimer()
        {
            if (timer == null)
            {
                return;
            }
            timer.Dispose();
            // Clearing the field lets a later StartExpiryTimer create a new timer.
            timer = null;
        }

        private void OnTimer(object state)
        {
            InvalidateExpired();
        }

        internal static double RoundValue(double value, int key1, char key2)
        {
            // Rounds up toward positive infinity, so 2.1 gives 3 and -2.1 gives -2.
            return System.Math.Ceiling(value);
        }
    }
}
