/*
 * Keeps cached pages in arrival order and evicts the oldest once more than the maximum are held.
 * Evicted pages stay in the list, and m_evictedUpTo marks the first one not yet evicted, so each
 * page is evicted at most once.
 */
using EvdeFen.Sql;
using EvdeFen.Util;

namespace App.Messaging
{

    internal sealed class PageCacheManager
    {
        // Enforce a valid but flexible number of cached pages
        private int m_maxPageCount = DataAccessRegistry.AppConfig.GetConfigAsInteger(EvdeFen.Sql.DbOptions.MaxCachePageCount, 5);

        private ItemList<CachedPage> m_pages;
        private int m_evictedUpTo;

        public PageCacheManager()
        {
            m_pages = new ItemList<CachedPage>();
            m_evictedUpTo = 0;
        }
        
        public int GetEvictedUpTo()
        {
            return m_evictedUpTo;
        }

        public void SetMaxPageCount(int e)
        {
            m_maxPageCount = e;
            EvictExcessPages();
        }

        public int GetMaxPageCount()
        {
            return m_maxPageCount;
        }

        public void AddPage(CachedPage e)
        {
            m_pages.Add(e);
            EvictExcessPages();
        }

        public CachedPage GetPage(int e)
        {
            return m_pages.Get(e);
        }

        public int GetPageCount()
        {
            return m_pages.Size();
        }


        /// <summary>
        /// With a maximum of 5 and 7 pages, pages 0 and 1 are evicted and m_evictedUpTo becomes 2.
        /// A maximum of 0 or less turns eviction off, and raising the maximum never restores an
        /// evicted page.
        /// </summary>
        private void EvictExcessPages()
        {
            if (m_maxPageCount <= 0)
                return;

            for (int i = m_evictedUpTo; i < GetPageCount() - m_maxPageCount; i++)
            {
                GetPage(i).Evict();
                m_evictedUpTo = i + 1;
            }
        }
    }

}
