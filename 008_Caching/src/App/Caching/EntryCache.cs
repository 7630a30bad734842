namespace App.Caching {
    using System;
    using System.Collections;
    
    
    /// <summary>
    /// Represents a cache containing recently used entries, keyed by their id.
    /// <para>
    /// When more entries are added than the cache size allows, the oldest entry
    /// and entries that are no longer valid are removed.
    /// </para>
    /// </summary>
    internal sealed class EntryCache {
        
        #region Methods
        
        /// <summary>
        /// Adds an entry to the cache.  This method ensures that recently added entries take priority over 
        /// old entries in the cache.
        /// </summary>
        /// <param name="b">
        /// Entry to add to the cache.
        /// </param>
        public void Put(Box b) {
            lock (m_cacheLock) {
                // The indexer replaces any entry already stored under the same Q() key, so a
                // duplicate does not grow the count.
                m_cachedPages[b.Q()] = b;

                // check to see if we need to purge old pages
                if (m_cachedPages.Count > m_pageCacheSize) {
                    // Purging starts only above the size, so the cache can briefly hold 201
                    // entries with the default of 200.
                    PurgeOldPages();
                }
            }
        }

        /// <summary>
        /// Gets the entry with the given id out of the 
        /// cache if it is still there.
        /// </summary>
        /// <param name="b">
        /// Id of the desired entry
        /// </param>
        /// <returns>
        /// The cached entry if it is still in the cache and valid, null otherwise
        /// </returns>
        public Box Get(byte[] b) {
            // Get also removes entries, so it takes the same lock as Put.
            lock (m_cacheLock) {
                // A lookup hits only if R gives the same string that Q() gave when the entry was
                // stored.
                string pageId = Box.R(b);
                // The Hashtable indexer returns null for a missing key.
                Box pg = (Box) m_cachedPages[pageId];
                if (pg != null) {
                    if (!pg.v()) {
                        m_cachedPages.Remove(pageId);
                        pg = null;
                    }
                }
                return pg;
            }

        }

        /// <summary>
        /// Clears the cache when it holds more entries than the cache size.  The oldest
        /// entry is removed.
        /// <para>
        /// This method also removes entries that are no longer valid.
        /// </para>
        /// </summary>
        private void PurgeOldPages() {
            Box pageToRemove = null;
            // Removals are collected and done after the loop, because changing a Hashtable while
            // enumerating it makes MoveNext throw InvalidOperationException.
            IEnumerator enumerator = m_cachedPages.Keys.GetEnumerator();

            ArrayList removeList = new ArrayList();
            while (enumerator.MoveNext()) {
                string pageId = (string) enumerator.Current;
                Box pg = (Box) m_cachedPages[pageId];
                if (pg != null) {
                    if (pg.v() == false) {
                        // if the entry is no longer valid, remove it from the cache
                        removeList.Add(pageId);
                    }
                    // The first call passes null, so T decides whether any entry can be chosen at
                    // all; whichever entry last made T return true is the one removed below.
                    if (pg.T(pageToRemove) == true) {
                        pageToRemove = pg;
                    }
                }
            }

            // remove the oldest page
            if (pageToRemove != null) {
                // If this entry is also in removeList, the second Remove is harmless, since
                // Hashtable.Remove ignores a missing key.
                m_cachedPages.Remove(pageToRemove.Q());
            }

            // remove entries in the list
            for (int i = 0; i < removeList.Count;i++) {
                m_cachedPages.Remove((string) removeList[i]);
            }
        }
        #endregion
        
        #region Members
        
        /// <summary>
        /// Keep cached entries as a HashTable
        /// </summary>
        private Hashtable m_cachedPages = new Hashtable();

        /// <summary>
        /// Object to lock when accessing the m_cachedPages Hashtable
        /// </summary>
        private object m_cacheLock = new object();
        
        /// <summary>
        /// The size of the cache.  This is a hint to the cache as to how many entries to keep in the cache.  The actual
        /// number of entries may be smaller.
        /// </summary>
        private int m_pageCacheSize = 200;
        #endregion
    }
}
