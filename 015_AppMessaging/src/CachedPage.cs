/*
 * Base for pages held by PageCacheManager, which calls Evict on old ones.
 */
using EvdeFen.Sql;
using EvdeFen.Util;


namespace App.Messaging
{
    internal abstract class CachedPage
    {
        public abstract void Evict();
        public abstract int GetSize();
    }
}
