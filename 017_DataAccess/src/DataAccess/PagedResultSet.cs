/*
 * Presents a result set that is fetched page by page as one continuous row sequence, with rows
 * numbered across every page seen so far. Next reads from the current page through the base reader
 * and, when that page is used up, NextPage0 asks the page provider for the next list of items and
 * attaches it to the same reader. An optional PageBuffer2 keeps the reader state saved for each
 * page, so that a rewind with Absolute(-1) can restore the first page and a later advance can
 * restore a saved page instead of fetching again. Registered watchers are told each time a page is
 * fetched.
 */
namespace DataAccess
{
    using System;

    using EvdeFen.Sql;
    using MelmeTro;
    using MelmeTro.core;
    using MelmeTro.core.j2cs;

    internal sealed partial class PagedResultSet : ConnectedResultSet, INextPageWatcher, IPageResult
    {
        /// <summary>
        /// The counter in conditions.o holds the zero-based number of the current page and is reset
        /// to 0 by Close and MoveToFirstPage.
        /// </summary>
        private Conditions conditions;
        /// <summary>
        /// Offset added to page-local positions to give global row numbers; Absolute subtracts it
        /// and GetRecordCount adds it.
        /// </summary>
        private int totalPageCount;
        private JavaArrayList<INextPageWatcher> watchers;
        /// <summary>
        /// Stays null unless CreatePageBuffer gets a positive size, and every use of it checks for
        /// null.
        /// </summary>
        private PageBuffer2 innerResult;

        private struct Conditions
        {
            public int o;
        }

        public PagedResultSet(ICoreConnection cnn, IPageProvider provider, MirorelItemReader reader)
            : base(cnn, reader)
        {
            this.pageProvider = provider;
            this.conditions.o = 0;
            this.totalPageCount = 0;
            this.watchers = new JavaArrayList<INextPageWatcher>();
        }

        public void CreatePageBuffer(int size)
        {
            // Entry 0 of the buffer is the current reader state, which is taken to be the first
            // page, so MoveToFirstPage can restore it later.
            if (size > 0)
            {
                innerResult = new PageBuffer2(size);
                innerResult.AddItem(((MirorelItemReader)_innerRS).SaveState());
            }
        }

        public void SetCacheSize(int t)
        {
            if (innerResult != null)
            {
                innerResult.SetSize(t);
            }
            return;
        }

        public override bool Next()
        {
            bool b;
            if (_innerRS.Next())
            {
                return true;
            }
            else
            {
                b = NextPage();
                return b;
            }
        }

        public override bool Absolute(int i)
        {
            int b;
            bool ret;
            // An argument of -1 means rewind. That works only if the first page is buffered, or if
            // the reader is still on page 0 and can simply move before its first row.
            if (i == -1)
            {
                if (innerResult != null && innerResult.GetCount() > 0)
                {
                    return MoveToFirstPage();
                }
                else if (conditions.o <= 0)
                {
                    totalPageCount = 0;
                    ret = _innerRS.Absolute(-1);
                    return ret;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                // Rows of earlier pages cannot be reached without the buffer, so a global index
                // below the current page's offset throws. The message arguments are the first and
                // last global row of the current page, for example 50 and 59 for a ten-row page at
                // offset 50.
                if (i < totalPageCount)
                {
                    string code = StringResolver.DecodeString(6L, null, 994154982, 7);
                    string message = StringResolver.DecodeString(1L, null, 994175450, 0);
                    object[] args = new object[] { totalPageCount, (totalPageCount + ((MirorelItemReader)_innerRS).GetItemCount() - 1) };
                    throw new MIRORELException(code, CoreProviderExceptions.LocalizedMessage(message, args));
                }
                else
                {
                    // Converts to a page-local index. With an offset of 50, global row 53 becomes
                    // 3 on the inner reader.
                    b = i - totalPageCount;
                    ret = _innerRS.Absolute(b);
                    return ret;
                }
            }
        }

        public override void AddNextPageWatcher(INextPageWatcher watcher)
        {
            bool b0 = false;
            // A null watcher is treated as already present, so both nulls and duplicates are
            // ignored.
            if (watcher != null)
            {
                b0 = watchers.Contains(watcher);
            }
            else
            {
                b0 = true;
            }
            if (!b0)
            {
                watchers.Add(watcher);
            }
        }

        public override void Close()
        {
            if (innerResult != null)
            {
                innerResult.Reset();
            }
            watchers.Clear();
            conditions.o = 0;
            totalPageCount = 0;
            // A failure while closing the provider is logged, not thrown, so base.Close still
            // runs.
            if (pageProvider != null)
            {
                try
                {
                    pageProvider.Close();
                }
                catch (Exception oe)
                {
                    logger.Log(TraceLevel.Normal, StringResolver.DecodeString(0L, null, 994179691, 4), Utilities.GetExceptionMessage(oe));
                }
            }

            base.Close();
        }

        public override int GetRecordCount()
        {
            int count = totalPageCount + ((MirorelItemReader)_innerRS).GetRecordCount();
            return count;
        }

        public bool SetIndexWithinPage(int index)
        {
            bool ret;
            // The value -1 is accepted and places the reader before the first row of the page.
            if (index < -1)
            {
                return false;
            }

            if (index < GetRowsInPage())
            {
                // The result of Absolute is ignored, so a valid index always returns true.
                _innerRS.Absolute(index);
                ret = true;
            }
            else
            {
                ret = false;
            }

            return ret;
        }

        public int GetRowsInPage()
        {
            int count = ((MirorelItemReader)_innerRS).GetItemCount();
            return count;
        }

        public int GetCacheSize()
        {
            int ret;
            if (innerResult == null)
            {
                ret = 0;
            }
            else
            {
                ret = innerResult.GetSize();
            }
            return ret;
        }

        public bool MoveToFirstPage()
        {
            bool ret;
            if (innerResult == null)
            {
                return false;
            }
            // The buffer index moves past 0 once more pages are saved than its size allows. After
            // that the first page counts as out of the window and the rewind is refused.
            if (innerResult.GetIndex() != 0)
            {
                ret = false;
                return ret;
            }
            object first = innerResult.GetItem(0);
            ((MirorelItemReader)_innerRS).RestoreState(first);
            this.conditions.o = 0;
            totalPageCount = 0;
            ret = true;
            return ret;
        }

        public bool NextPage()
        {
            bool ret = NextPage0();
            return ret;
        }

        public bool IsPagingSupport()
        {
            bool ret = true;
            return ret;
        }

        public void OnNextPage(object queryresult)
        {
            for (int i = 0; i < watchers.Size(); i++)
            {
                watchers.Get(i).OnNextPage(queryresult);
            }
            return;
        }

        public void OnPageEnd(PageInfo pageInfo)
        {
            for (int i = 0; i < watchers.Size(); i++)
            {
                watchers.Get(i).OnPageEnd(pageInfo);
            }
            return;
        }

        private bool NextPage0()
        {
            MirorelItemReader reader;
            object o;
            bool ret;

            // The page number is advanced before either path runs, so it also selects which saved
            // state the buffer path restores.
            conditions.o++;
            reader = (MirorelItemReader)_innerRS;
            // The page was saved during an earlier pass after a rewind, so its state is restored
            // instead of asking the provider again.
            if (innerResult != null && conditions.o < innerResult.GetCount())
            {
                o = innerResult.GetItem(conditions.o);
                reader.RestoreState(o);
                totalPageCount += reader.GetItemCount();
                ret = _innerRS.Next();
                return ret;
            }

            JavaArrayList<MIRORELItem> cache = NextPageVector();
            if (cache == null)
            {
                return false;
            }
            // The row count of the page being left is added to the offset before the new list
            // replaces it.
            totalPageCount += reader.GetItemCount();
            reader.Attach(cache);
            if (!reader.Next())
            {
                // An empty page is skipped by recursing to fetch the following one, until a page
                // has a row or the provider runs out.
                return NextPage0();
            }
            if (innerResult != null)
            {
                innerResult.AddItem(reader.SaveState());
            }
            return true;
        }

        private JavaArrayList<MIRORELItem> NextPageVector()
        {
            JavaArrayList<MIRORELItem> itemlist = null;

            // With no provider there is nothing more to fetch, so null makes NextPage0 report the
            // end.
            if (pageProvider == null) return itemlist;

            try
            {
                while (true)
                {
                    // Watchers are notified after GetResults and before the results are cast, so a
                    // bad result type still reaches them first and then fails inside the try.
                    if (pageProvider.NextPage())
                    {
                        object o = pageProvider.GetResults();
                        for (int i = 0; i < watchers.Size(); i++)
                        {
                            watchers.Get(i).OnNextPage(this);
                        }
                        itemlist = (JavaArrayList<MIRORELItem>)o;
                        break;
                    }
                    else
                    {
                        // A false return from the provider means no further page, which NextPage0
                        // reports as the end of the rows.
                        return null;
                    }
                }
            }
            catch (Exception e)
            {
                if (logger != null)
                {
                    logger.LogException(TraceLevel.Error, ResponseParser.DecodeStringAlternate(8, 333513050, '£'), e);
                }

                // Every provider failure is wrapped in an MIRORELException, so callers get one
                // exception type.
                throw new MIRORELException(ResponseParser.DecodeStringAlternate(8, 333513050, 'Z'), ProtocolException.FormatException(e), e);
            }

            return itemlist;

        }

        internal sealed partial class PageBuffer2
        {
            /// <summary>
            /// Window size for saved states. A value of 0 or less means no window, and index then
            /// stays where it is.
            /// </summary>
            private int maxRows;
            private JavaArrayList<object> data;
            /// <summary>
            /// Position of the oldest state still inside the window. Entries before it stay in data
            /// and can still be fetched by GetItem.
            /// </summary>
            private int index;

            public PageBuffer2(int maxRows)
            {
                this.maxRows = maxRows;
                this.data = new JavaArrayList<object>();
                this.index = 0;
            }

            public int GetIndex()
            {
                return index;
            }

            public void SetSize(int maxRows)
            {
                this.maxRows = maxRows;
                // A smaller size can move index forward, but a larger size never moves it back.
                UpdateIndex();
            }

            public int GetSize()
            {
                return maxRows;
            }

            public void AddItem(object o)
            {
                data.Add(o);
                UpdateIndex();
            }

            public object GetItem(int i)
            {
                return data.Get(i);
            }

            public int GetCount()
            {
                return data.Size();
            }

            private void UpdateIndex()
            {
                if (maxRows > 0)
                {
                    // This moves index up to GetCount() - maxRows and never lowers it. With
                    // maxRows 3 and five items, index ends at 2.
                    for (int i = index; i < GetCount() - maxRows; i++)
                    {
                        index = i + 1;
                    }
                }
            }

            public void Reset()
            {
                // Reset clears the saved states and the window position but keeps maxRows.
                data = new JavaArrayList<object>();
                index = 0;
            }
        }
    }
}
