using EvdeFen.Sql;
using MelmeTro.core;
using MelmeTro.core.j2cs;

namespace DataAccess
{
    internal sealed class PageCache
    {

        private JavaArrayList<CachePage> commands_Renamed;

        /// <summary>
        /// Index of the first page not yet flushed. Flushed pages stay in the list.
        /// </summary>
        private int sharedStatementCacheOffset;

        /// <summary>
        /// The default is 5 when configuration gives no value.
        /// </summary>
        private int statementCacheMaxCount = ProviderOptions.Configurations.GetConfigAsInteger(DbOptions.MaxCachePageCount, 5);

        /// Constructs a new object.
        public PageCache()
        {
            commands_Renamed = new JavaArrayList<CachePage>();
            sharedStatementCacheOffset = 0;
        }

        /// Gets the shared statement cache offset.
        public int GetPosition()
        {
            return sharedStatementCacheOffset;
        }

        /// <summary>
        /// Sets the shared statement cache page count.
        /// </summary>
        /// <param name="newCnt">The new page count.</param>
        public void SetMaxPages(int newCnt)
        {
            statementCacheMaxCount = newCnt;
            // Lowering the limit flushes the surplus older pages at once.
            maintain();
        }

        /// Gets the shared statement cache page count.
        public int GetMaxPages()
        {
            return statementCacheMaxCount;
        }

        /// <summary>
        /// Adds the specified command.
        /// </summary>
        /// <param name="command">The command.</param>
        public void AddPage(CachePage command)
        {
            // Pages are only appended, so a lower index means an older page.
            commands_Renamed.Add(command);
            maintain();
        }

        /// <summary>
        /// Gets the command.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <returns></returns>
        public CachePage GetPage(int index)
        {
            return commands_Renamed.Get(index) as CachePage;
        }

        /// <summary>
        /// Gets the size.
        /// </summary>
        /// <returns></returns>
        public int GetCount()
        {
            return commands_Renamed.Size();
        }

        /// <summary>
        /// Maintains this instance.
        /// </summary>
        private void maintain()
        {
            // A limit of zero or below turns trimming off, and pages are kept without limit.
            if (statementCacheMaxCount > 0)
            {
                // Flushes pages from the marker up to count minus limit, so the newest pages stay.
                // With 7 pages, limit 5 and marker 0, pages 0 and 1 are flushed and the marker
                // becomes 2.
                for (int i = sharedStatementCacheOffset; i < (GetCount() - statementCacheMaxCount); i++)
                {
                    GetPage(i).Flush();
                    // The marker only moves forward, so a page is never flushed twice. Raising the
                    // limit later does not undo earlier flushes.
                    sharedStatementCacheOffset = i + 1;
                }
            }
        }

        internal sealed class PageInfo
        {
            internal FeedContext Source;
            internal bool IsLoaded;
            internal string Key;
            internal string Path;
            internal int Length;
            internal string Label;
            internal long Timestamp;
            internal CommandBuilder Mode;
            internal EntityEncoder Format;

            internal PageInfo()
            {
            }
        }

        internal static System.Runtime.InteropServices.GCHandle PinObject<T0>(T0 value, System.Runtime.InteropServices.GCHandleType type, int key1, int key2) where T0 : class
        {
            return System.Runtime.InteropServices.GCHandle.Alloc(value, type);
        }
    }
}
