/*
 * Blocks an IP address for a set time once it has made MAX_ATTEMPTS attempts within a time window.
 * Add counts each attempt in a CountMinSketch, which is replaced when the window lapses, and
 * stores a timed BlockEntry in blockedIPs; IsBlocked checks that table. Both methods prune expired
 * entries under the same lock.
 */
using System;

namespace MelmeTro.core
{
    public class IPBlocker
    {
        // Configuration
        public const int MAX_ATTEMPTS = 5;
        private CountMinSketch cms;

        /// <summary>
        /// ExpiresAtMs is the creation time plus duration, e.g. now + 600000 ms for a ten-minute
        /// block.
        /// </summary>
        internal sealed class BlockEntry
        {
            public String Ip;
            public long ExpiresAtMs;
            
            public BlockEntry(String ip, long duration)
            {
                this.Ip = ip;
                ExpiresAtMs = DataAccess.TimeHelper.GetUnixTimeMilliseconds() + duration;
            }
            
            public bool IsExpired()
            {
#pragma warning disable
                // Strict comparison, so an IP is still blocked in the exact millisecond of expiry.
                return ExpiresAtMs < DataAccess.TimeHelper.GetUnixTimeMilliseconds();
#pragma warning restore
            }
        }

        private MelmeTro.core.j2cs.JavaHashtable<String, BlockEntry> blockedIPs;
        private long windowStart;
        public static long BLOCK_TIME_MS = 600000L; // 10 Mins
        public static long WINDOW_MS = 180000L; // 3 Mins
        public static long ONE_MINUTE = 60000L; // 1 Min
        private object syncRoot;
        private long lastCleanTime;

        public IPBlocker(){
            blockedIPs = new MelmeTro.core.j2cs.JavaHashtable<String, BlockEntry>();
            syncRoot = new object();
            init();
            // Pruning is first allowed one minute after construction.
            lastCleanTime = DataAccess.TimeHelper.GetUnixTimeMilliseconds() + ONE_MINUTE;
        }

        public bool IsBlocked(String ip) {
            lock (syncRoot) {
                if (needsCleaning()) {
                    reset();
                }
                // Pruning runs first, so an IP whose block has lapsed reports false.
                return blockedIPs.ContainsKey(ip);
            }
        }

        public bool Add(String ip) {
            lock (syncRoot) {
                bool blockedNow = false;
                // Once more than WINDOW_MS has passed since windowStart, the counts start over:
                // four attempts, then a pause of over three minutes, and the next attempt counts
                // as one.
                if (outOfWindow()) {
                    init();
                }
                if (needsCleaning()) {
                    reset();
                }
                cms.Add(ip);
                int attempts = cms.Get(ip);
                // The fifth attempt in a window returns true. Each later attempt puts a new entry,
                // which pushes the expiry out again.
                if (attempts >= MAX_ATTEMPTS) {
                    blockedIPs.Put(ip, new BlockEntry(ip, BLOCK_TIME_MS));
                    blockedNow = true;
                }
                else {
                    blockedNow = false;
                }
                return blockedNow;
            }
        }

        private bool needsCleaning() {
            return DataAccess.TimeHelper.GetUnixTimeMilliseconds() > lastCleanTime;
        }

        private bool outOfWindow() {
            return windowStart + WINDOW_MS < DataAccess.TimeHelper.GetUnixTimeMilliseconds();
        }

        private void reset() {
            // Get all the expired IPs
            MelmeTro.core.j2cs.JavaVector<String> expiredKeys  = new MelmeTro.core.j2cs.JavaVector<String>();
            // Keys are gathered first and removed after the loop, so the table is not changed
            // while it is being enumerated.
            MelmeTro.core.j2cs.JavaEnumeration keys = blockedIPs.Keys();
            while (keys.HasMoreElements()){
#pragma warning disable
                String ip = (String)keys.NextElement();
#pragma warning restore
                BlockEntry be = (BlockEntry)blockedIPs.Get(ip);
                if (be.IsExpired()) {
                    expiredKeys.Add(ip);
                }
            }
            
            // Unblock expired IPs
            foreach(String key in expiredKeys)
            {
                blockedIPs.Remove(key);
            }
        }

        private void init(){
            // A fresh sketch and a new windowStart together begin a new counting window.
            cms = new CountMinSketch(Math.Pow(10, -7), 0.0005);
            windowStart = DataAccess.TimeHelper.GetUnixTimeMilliseconds();
        }
    }
}
