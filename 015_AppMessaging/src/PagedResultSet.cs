using System;
using System.Collections;
using System.IO;
using EvdeFen.Sql;
using System.Collections.Generic;

namespace App.Messaging
{
    /// <summary>
    /// Implements the IResultSet interface.
    /// </summary>
    internal class PagedResultSet : ResultSetBase, INextPageWatcher, IPageResult, ISPResultSet
    {
        /// <summary>Returns the next set of data.</summary>
        private IQueryCursor pageSource;

        /// <summary>
        /// The rows of the current page.
        /// </summary>
        private ItemList<DataRow2> pageRows;

        /// <summary>
        /// The watchers told when a page is fetched or ends.
        /// </summary>
        private ItemList<INextPageWatcher> pageWatchers;

        /// <summary>Stores the ordinal of the column of column metadata in the resultset.</summary>
        private PagedResultSet.ColumnBinding[] columnBindings;

        /// <summary>Stores the number of rows affected.</summary>
        private int rowsAffected;

        /// <summary>Returns the accumulated number of rows that have so far been returned.</summary>
        private int rowOffset;

        /// <summary>
        /// Row number from which non-key text values are masked; -1 means no masking. It starts
        /// from the connection's retryCount in the three-argument constructor and can be overridden
        /// by SetTrialLimit.
        /// </summary>
        private int trialLimit;

        /// <summary>Stores the index of the current row.</summary>
        protected internal int RowIndex;

        /// <summary>
        /// Stores the list of pages that are imported to the memory.
        /// </summary>
        private PageCacheManager pageCache;

        /// <summary>Indicates the current page number.</summary>
        private int pageNumber;

        /// <summary>
        /// When true, BuildColumnBindings matches columns by their bare lower-cased name even if
        /// qualifyColumns is set.
        /// </summary>
        private bool bareNames;

        /// <summary>
        /// Chooses between the table alias and the table name as the qualifier when column names
        /// are looked up qualified.
        /// </summary>
        private bool useTableAlias;

        /// <summary>
        /// Set in Initialize only when verbosity is at least 5 and a log file is configured; it
        /// makes Next log each cursor move.
        /// </summary>
        private bool traceEnabled;

        /// <summary>
        /// Released and cleared in ReleaseBinaryCache; Close calls it.
        /// </summary>
        private ByteStream2 binaryStream;

        /// <summary>
        /// Absolute row position (rowOffset + RowIndex) that cachedValues belongs to; -1 means
        /// nothing is cached.
        /// </summary>
        private int cachedRowIndex;

        /// <summary>
        /// Column of the last binary value that was resolved.
        /// </summary>
        private int cachedColumnIndex;

        /// <summary>
        /// Resolved binary values for one row, indexed by column. DBNull.Value marks a column that
        /// resolved to null, so null can still mean "not resolved yet".
        /// </summary>
        private object[] cachedValues;

        /// <summary>
        /// Must be set before Initialize, because Initialize creates the page cache and stores the
        /// first page only when this is true.
        /// </summary>
        private bool cachePages;

        /// <summary>
        /// When set, columns are looked up as "table.column" rather than by the bare column name.
        /// </summary>
        private bool qualifyColumns;

        /// <summary>Initializes a new instance.</summary>
        public PagedResultSet()
        {
            // -1 means the affected-row count is unknown.
            this.rowsAffected = -1;
            this.trialLimit = -1;
            this.RowIndex = -1;
            // Watchers notified on page changes; AddNextPageWatcher keeps this list free of nulls
            // and duplicates.
            this.pageWatchers = new ItemList<INextPageWatcher>();
        }

        /// <summary>
        /// Initializes a new instance with a result table and a statement.
        /// </summary>
        /// <param name="e">The result table.</param>
        /// <param name="i">The SQL statement.</param>
        /// <param name="l">The connection.</param>
        /// <param name="p">The <see cref="T:StatementBase" /> object.</param>
        public PagedResultSet(ItemList<DataRow2> e, SqlStatement i, ConnectionBase l, StatementBase p) : this(i, l, p)
        {
            this.pageRows = e;
            this.rowsAffected = -1;
            this.bareNames = false;
            this.useTableAlias = true;
            // Bindings depend on the rows just assigned, because an indexed first row supplies the
            // name-to-index table.
            this.BuildColumnBindings();
        }

        /// <summary>
        /// Initializes a new instance with the <see cref="T:SqlStatement" /> object.
        /// </summary>
        /// <param name="e">The <see cref="T:SqlStatement" /> object.</param>
        /// <param name="i">The connection.</param>
        /// <param name="l">The <see cref="T:StatementBase" /> object.</param>
        public PagedResultSet(SqlStatement e, ConnectionBase i, StatementBase l) : base(e, i, l)
        {
            this.rowsAffected = -1;
            this.trialLimit = -1;
            this.RowIndex = -1;
            this.pageWatchers = new ItemList<INextPageWatcher>();
            // A missing connection leaves masking off.
            this.trialLimit = i == null ? -1 : i.retryCount;
            this.cachedRowIndex = -1;
            this.cachedColumnIndex = -1;
            this.traceEnabled = false;
        }

        /// <summary>
        /// Set the metadata table in the result set.
        /// </summary>
        public void Initialize()
        {
            // Bindings are rebuilt first, so the cached first page stores the current bindings.
            this.BuildColumnBindings();
            if (connection != null)
            {
                if (this.cachePages)
                {
                    this.pageCache = new PageCacheManager();
                    // Page 0 goes into the cache, so MoveToFirstPage can return to it later while
                    // it has not been evicted.
                    this.pageCache.AddPage(new PagedResultSet.CachedPage(this.columnBindings, this.pageRows));
                }
                // Verbosity 5 or more and a non-empty log file turn on the per-row trace in Next.
                this.traceEnabled = connection.GetVerbosity() >= 5 && !StringUtil.IsNullOrEmpty(connection.GetLogFile());
            }
        }

        /// <summary>Sets the result table.</summary>
        /// <param name="e">The result table.</param>
        public void SetRows(ItemList<DataRow2> e)
        {
            this.pageRows = e;
        }

        /// <summary>Sets the object for acquiring the next page.</summary>
        /// <param name="e">The object for acquiring the next page.</param>
        public void SetPageSource(IQueryCursor e)
        {
            this.pageSource = e;
        }

        /// <summary>Sets the number of rows affected.</summary>
        /// <param name="e">The number of rows affected.</param>
        public void SetRowsAffected(int e)
        {
            this.rowsAffected = e;
        }

        /// <summary>Sets whether to use the page result set.</summary>
        /// <param name="e">Indicates whether to use the page result set</param>
        public void SetCachePages(bool e)
        {
            this.cachePages = e;
        }

        /// <summary>Sets the compatibility of field names.</summary>
        /// <param name="e">The compatibility of field names</param>
        public void SetBareNames(bool e)
        {
            this.bareNames = e;
        }

        /// <summary>Sets whether field names are qualified with the table alias rather than the table name.</summary>
        /// <param name="e">Whether to use the table alias.</param>
        public void SetTableAliasUse(bool e)
        {
            this.useTableAlias = e;
        }

        /// <summary>
        /// Sets a value indicating whether field names are qualified with the table name.
        /// </summary>
        /// <param name="e">Whether to qualify field names.</param>
        public void SetQualifyColumns(bool e)
        {
            this.qualifyColumns = e;
        }

        /// <summary>
        /// Adds the <see cref="T:INextPageWatcher" /> instance to receive an event that moves to the next page.
        /// </summary>
        /// <param name="e">
        /// The <see cref="T:INextPageWatcher" /> instance
        /// </param>
        public override void AddNextPageWatcher(INextPageWatcher e)
        {
            // Null or already registered watchers are ignored, so each watcher receives each event
            // only once.
            if (e == null)
            {
                return;
            }
            if (this.pageWatchers.Contains(e))
            {
                return;
            }
            this.pageWatchers.Add(e);
        }

        /// <summary>
        /// Moves the cursor to the previous row in the local data and returns true if the destination is a valid row; otherwise returns false.
        /// </summary>
        /// <returns>
        /// true if the destination is a valid row; otherwise false.
        /// </returns>
        public override bool Previous()
        {
            // Moves only inside the current page; it never loads an earlier page.
            if (this.pageRows == null)
            {
                return false;
            }
            // Stops at row 0; going below that would put the cursor before the first row.
            if (this.RowIndex > 0)
            {
                this.RowIndex--;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Moves the cursor to the next row in the local data and returns true if the destination is a valid row; otherwise returns false.
        /// </summary>
        /// <returns>
        /// true if the destination is a valid row; otherwise false.
        /// </returns>
        public override bool Next()
        {
            // The trace shows the 1-based row being left. For example, RowIndex 2 on a 10-row page
            // logs "3 of 10".
            if (this.traceEnabled)
            {
                int num = (this.pageRows == null) ? 0 : this.pageRows.Size();
                this.connection.WriteLog("QueryRS.Cursor: " + (this.RowIndex + 1) + " of " + num, 6);
            }
            if (this.pageRows == null)
            {
                return false;
            }
            // Within the page the index just advances; at the last row the next page is fetched.
            if (this.RowIndex < this.pageRows.Size() - 1)
            {
                this.RowIndex++;
                return true;
            }
            return this.LoadNextPage();
        }

        /// <summary>
        /// Moves the cursor relative to the first row of the local data.
        /// </summary>
        /// <param name="e">The number of rows away from the first row in the local data to move the cursor to.</param>
        /// <returns>true if the destination is a valid row; otherwise false.</returns>
        public override bool Absolute(int e)
        {
            // With cached pages, -1 rewinds to page 0 from any page, as long as page 0 has not
            // been evicted.
            if (this.pageCache != null && e == -1 && this.pageCache.GetPageCount() > 0)
            {
                return this.MoveToFirstPage();
            }
            if (e == -1)
            {
                // Without a cache, the rows of earlier pages have been discarded, so rewinding
                // only works while still on the first page.
                if (this.pageNumber > 0)
                {
                    return false;
                }
                this.pageNumber = 0;
                this.rowOffset = 0;
                this.RowIndex = -1;
            }
            // The absolute position is turned into a page-local index. For example, with rowOffset
            // 100, position 105 becomes index 5, and -1 places the cursor before the first row.
            int num = e - this.rowOffset;
            if (num >= -1 && num < this.pageRows.Size())
            {
                this.RowIndex = num;
                return true;
            }
            // Positions outside the current page cannot be reached here, because this method never
            // fetches other pages.
            throw new MirorelException("QueryResultSet", ErrorFactory2.Format("Index out of range: The index must be between 1 and {0}.", new object[] { 0, this.pageRows.Size() }));
        }

        /// <summary>Close the result set.</summary>
        public override void Close()
        {
            this.columnBindings = null;
            this.pageRows = null;
            this.RowIndex = -1;
            this.rowOffset = 0;
            this.pageCache = null;
            this.pageNumber = 0;
            this.rowsAffected = -1;
            // Clears the per-row binary cache so that values are not reused after a reopen.
            this.ReleaseBinaryCache();
            if (this.pageSource != null)
            {
                // Resets the cursor, so the same source can be read again from the start.
                this.pageSource.Reset();
            }
            base.Close();
        }

        /// <summary>
        /// Obtains the total ordinal number of the current row across all the pages.
        /// </summary>
        /// <returns>The total ordinal number of the current row.</returns>
        public override int CountRemaining()
        {
            // Returns the absolute index of the current row across pages. For example, 100 rows on
            // earlier pages plus RowIndex 4 gives 104.
            return this.rowOffset + this.RowIndex;
        }

        /// <summary>Clones itself.</summary>
        /// <returns>The <see cref="T:ResultSetBase" /> object.</returns>
        public override ResultSetBase CloneResult()
        {
            PagedResultSet psf = new PagedResultSet();
            this.CopyTo(psf);
            return psf;
        }

        /// <summary>
        /// Returns the number of rows affected by a SqlStatement, if available.
        /// </summary>
        /// <returns>
        /// The number of rows affected by an SQL statement or -1, if the result set was not generated using a SqlStatement.
        /// </returns>
        public override int GetRowsAffected()
        {
            return this.rowsAffected;
        }

        /// <summary>A procedure's output values stand in its output row, in the columns named after them.</summary>
        public object GetOutputValue(string e, int i)
        {
            for (int l = 0; this.columns != null && l < this.columns.Length; l++)
            {
                if (StringUtil.EqualsIgnoreCase(this.columns[l].GetColumnAlias(), e))
                {
                    return i == -99 ? this.GetValue(l) : this.GetValue(l, i);
                }
            }
            throw new MirorelException("QueryResultSet", "No output column " + e + ".");
        }

        public SpParameterInfo[] GetOutputParameters()
        {
            throw new NotSupportedException();
        }

        public object GetReturnValue(int e)
        {
            return null;
        }

        /// <summary>Invoked when moving to the next page.</summary>
        public void OnNextPage()
        {
            // Notifies the watchers in the order they were registered.
            for (int i = 0; i < this.pageWatchers.Size(); i++)
            {
                this.pageWatchers.Get(i).OnNextPage();
            }
        }

        /// <summary>Invoked when paging is complete.</summary>
        /// <param name="e">A <see cref="T:PageInfo" /> object.</param>
        public void OnPageEnd(PageInfo e)
        {
            for (int i = 0; i < this.pageWatchers.Size(); i++)
            {
                this.pageWatchers.Get(i).OnPageEnd(e);
            }
        }

        /// <summary>
        /// Moves the index pointer to be the set size position.
        /// </summary>
        /// <param name="e">The number of the data array.</param>
        /// <returns>Returns True if the movement succeeded.</returns>
        public bool SetIndexWithinPage(int e)
        {
            // Accepts -1 (before the first row) up to the last index of the current page; it does
            // not fetch pages.
            if (e >= -1 && e < GetRowsInPage())
            {
                this.RowIndex = e;
                return true;
            }
            return false;
        }

        /// <summary>Sets the number of cache pages.</summary>
        /// <param name="e">The number of cache pages.</param>
        public void SetCacheSize(int e)
        {
            if (this.pageCache != null)
            {
                // Has no effect unless Initialize created a cache, which requires
                // SetCachePages(true).
                this.pageCache.SetMaxPageCount(e);
            }
        }

        /// <summary>Obtains the number of cache pages.</summary>
        /// <returns>The number of cache pages.</returns>
        public int GetCacheSize()
        {
            if (this.pageCache != null)
            {
                return this.pageCache.GetMaxPageCount();
            }
            return 0;
        }

        /// <summary>Obtains the number of rows of the current page size.</summary>
        /// <returns>The number of rows or zero if the size is unknown.</returns>
        public int GetRowsInPage()
        {
            if (this.pageRows != null)
            {
                return this.pageRows.Size();
            }
            return 0;
        }

        /// <summary>Move the cursor to the first page.</summary>
        /// <returns>True if the destination is a valid row.</returns>
        public bool MoveToFirstPage()
        {
            // An evicted-up-to mark above 0 means page 0 has been dropped from the cache, so
            // rewinding is impossible.
            if (this.pageCache != null && this.pageCache.GetEvictedUpTo() == 0)
            {
                PagedResultSet.CachedPage bg = (PagedResultSet.CachedPage)((object)this.pageCache.GetPage(0));
                this.columnBindings = bg.Columns;
                // Restores both the rows and the bindings of page 0, because each page may have
                // been bound differently.
                this.pageRows = bg.Rows;
                this.pageNumber = 0;
                this.rowOffset = 0;
                this.RowIndex = -1;
                return true;
            }
            return false;
        }

        /// <summary>Move the cursor to the next page.</summary>
        /// <returns>True if the destination is a valid row.</returns>
        public bool NextPage()
        {
            return this.LoadNextPage();
        }

        /// <summary>
        /// Verify that a row can be acquired in the specified page.
        /// </summary>
        /// <returns>True if supported. Otherwise false.</returns>
        public bool IsPagingSupport()
        {
            return true;
        }

        /// <summary>Obtains the current row.</summary>
        /// <returns>The <see cref="T:DataRow2" /> object.</returns>
        public DataRow2 GetCurrentRow()
        {
            if (this.pageRows == null)
            {
                return null;
            }
            // -1 means the cursor is before the first row, so there is no current row.
            if (this.RowIndex == -1)
            {
                return null;
            }
            return this.pageRows.Get(this.RowIndex);
        }

        /// <summary>Sets the row number from which non-key text values are masked.</summary>
        /// <param name="e">The row number, or -1 for no limit.</param>
        public void SetTrialLimit(int e)
        {
            this.trialLimit = e;
        }

        /// <summary>
        /// It duplicates the write-once member.
        /// </summary>
        /// <param name="e">
        /// The instance of copy destination
        /// </param>
        protected internal override void CopyTo(ResultSetBase e)
        {
            PagedResultSet psf = (PagedResultSet)e;
            psf.rowsAffected = this.rowsAffected;
            // The copy gets its own row list, so clearing the list in LoadNextPage on one instance
            // leaves the other untouched. The bindings and page cache remain shared.
            psf.pageRows = new ItemList<DataRow2>();
            psf.pageRows.AddAll(this.pageRows);
            psf.columnBindings = this.columnBindings;
            psf.RowIndex = this.RowIndex;
            psf.rowOffset = this.rowOffset;
            psf.pageCache = this.pageCache;
            psf.pageNumber = this.pageNumber;
            base.CopyTo(e);
        }

        /// <summary>Acquires a value.</summary>
        /// <param name="e">An index starting at 0.</param>
        /// <param name="i">The SQL type. See SqlDataType</param>
        /// <param name="l">The DateTime kind. See <see cref="T:DateValue" />.</param>
        /// <returns>The value.</returns>
        protected internal override object ConvertValue(int e, int i, int l)
        {
            // Reading requires a prior successful Next or positioning call.
            if (this.RowIndex == -1)
            {
                throw new MirorelException("CBaseResultSet", ErrorFactory2.Format("You must iterate through the result set and check for the next row before reading from it.", new object[0]
                {
                }));
            }
            SqlColumnMeta metadata = this.statement.GetColumns().Get(e).GetMetadata();
            if (metadata == null || this.pageRows == null || this.pageRows.Get(this.RowIndex) == null)
            {
                return null;
            }
            // A ResultIndex above -1 means the row is indexed and the value is read by position;
            // otherwise the value is looked up by the parsed name in Mapping.
            PagedResultSet.ColumnBinding bc = this.columnBindings[e];
            int num = bc.ResultIndex;
            string text = null;
            DataRow2 row = this.pageRows.Get(this.RowIndex);
            // Masking applies only to text reads (type 16) of non-key columns at or beyond the
            // absolute row trialLimit.
            if (this.trialLimit != -1 && this.CountRemaining() >= this.trialLimit && i == 16 && !metadata.GetInfo().GetIsKey())
            {
                text = "N/A-Trial Version";
                // The mask is shortened to one less than the column size. For example, a column
                // size of 10 gives the first 9 characters of the mask.
                if (metadata.GetInfo().GetColumnSize() < "N/A-Trial Version".Length)
                {
                    text = "N/A-Trial Version".Substring(0, metadata.GetInfo().GetColumnSize() - 1);
                }
            }
            else
            {
                if (num > -1)
                {
                    ArrayList items = ((MirorelItemView)row).GetArrayList();
                    // A short row leaves text null instead of throwing.
                    if (items.Count > num)
                    {
                        text = (string)items[num];
                    }
                }
                else
                {
                    if (!row.IsIndexed())
                    {
                        text = ((MirorelItemView)row).GetData().GetParsedValue(bc.Mapping, true);
                    }
                }
            }
            // A formula or a constant replaces the stored text; a formula result is returned as-is
            // only when its type already equals the requested type.
            if (metadata.Formula != null && metadata.EvaluateFormula)
            {
                try
                {
                    // -99 never equals a requested type, so a formula without a function always
                    // goes through text conversion.
                    int num2 = -99;
                    if (metadata.Formula.GetFunction() != null)
                    {
                        num2 = metadata.Formula.GetFunction().GetReturnDataType();
                    }
                    object result = metadata.Formula.Evaluate(row);
                    if (num2 == i)
                    {
                        return result;
                    }
                    text = this.fallbackConverter.FormatValue(result);
                }
                catch (Exception ex)
                {
                    throw new MirorelException("", MailException.GetMessage(ex));
                }
            }
            else if (metadata.SqlConstant != null && metadata.EvaluateConstant)
            {
                text = metadata.SqlConstant.GetValueAsString((string)null);
            }
            ColumnInfo info = metadata.GetInfo();
            // Binary columns of binary subtype 3 are resolved through the settings resolver when
            // one exists; otherwise they fall through to ordinary conversion.
            if (i == 1 && info.GetDataType() == 1 && info.GetBinaryDataType() == 3)
            {
                IValueResolver resolver = (this.settings == null) ? null : this.settings.CreateBinaryHandler();
                if (resolver != null)
                {
                    return this.ReadBinaryValue(resolver, info, e, text);
                }
            }
            try
            {
                if (i == 16)
                {
                    if (info != null)
                    {
                        int dataType = info.GetDataType();
                        if (dataType == 6)
                        {
                            // The useIndependentTime extra info selects the conversion overload
                            // that is passed false.
                            if (StringUtil.ParseBool(info.GetExtraInfo("useIndependentTime"), false))
                            {
                                DateValue o = (DateValue)this.fallbackConverter.ConvertValueWith(text, dataType, l, false);
                                return this.converter.FormatValue(o);
                            }
                            DateValue o2 = (DateValue)this.fallbackConverter.ConvertValue(text, dataType, l);
                            return this.converter.FormatValue(o2);
                        }
                        else
                        {
                            if (dataType == 5)
                            {
                                DateValue o3 = (DateValue)this.fallbackConverter.ConvertValue(text, dataType, l);
                                // Dates read as text are always formatted as yyyy-MM-dd.
                                return this.converter.FormatWithPattern(o3, "yyyy-MM-dd");
                            }
                            if (dataType == 17)
                            {
                                DateValue o4 = (DateValue)this.fallbackConverter.ConvertValue(text, dataType, l);
                                string format;
                                // Milliseconds are shown only when they are non-zero. For example,
                                // 10:05:03.250 is shown as "10:05:03.250", but 10:05:03.000 is
                                // shown as "10:05:03".
                                if (o4 != null && o4.GetMillisecond() > 0)
                                {
                                    format = "HH:mm:ss.fff";
                                }
                                else
                                {
                                    format = "HH:mm:ss";
                                }
                                return this.converter.FormatWithPattern(o4, format);
                            }
                            if (dataType == 1)
                            {
                                // Binary-typed columns read as text return the stored text
                                // unchanged.
                                return text;
                            }
                            object o5 = this.fallbackConverter.ConvertValue(text, dataType, l);
                            return this.converter.FormatValue(o5);
                        }
                    }
                }
                else
                {
                    if (i == 5 || i == 6 || i == 17)
                    {
                        if (info != null)
                        {
                            // For an empty date or time, the MinimumDateTime connection property
                            // takes precedence over column nullability. Without it, nullable
                            // columns give null and non-nullable columns give 0001-01-01 00:00:00.
                            if (text == null || text.Equals(""))
                            {
                                if (this.connection != null && this.connection.GetBoolProperty("MinimumDateTime", false))
                                {
                                    return new DateValue(1, 1, 1, 0, 0, 0, 0);
                                }
                                if (info.GetIsNullable())
                                {
                                    return null;
                                }
                                return new DateValue(1, 1, 1, 0, 0, 0, 0);
                            }
                            int dataType2 = info.GetDataType();
                            bool useIndependentTime = false;
                            if (dataType2 == 6)
                            {
                                useIndependentTime = StringUtil.ParseBool(info.GetExtraInfo("useIndependentTime"), false);
                            }
                            if (useIndependentTime)
                            {
                                return this.fallbackConverter.ConvertValueWith(text, dataType2, l, false);
                            }
                            // The column's own date type drives the parse here. A requested time
                            // (17) on a column of another type still parses using the column's
                            // type.
                            if (dataType2 == 5 || dataType2 == 6 || i == 17)
                            {
                                return this.fallbackConverter.ConvertValue(text, dataType2, l);
                            }
                        }
                    }
                }
                // Any other requested type is converted from the text using that requested type.
                return this.fallbackConverter.ConvertValue(text, i, l);
            }
            catch (Exception ex2)
            {
                // Conversion failures for ignored types are logged and read as null; all other
                // failures are rethrown.
                if (this.IsIgnoredType(i))
                {
                    if (this.connection != null)
                    {
                        this.connection.WriteLog(MailException.GetMessage(ex2), 0);
                    }
                    return null;
                }
                throw ex2;
            }
        }

        /// <summary>Obtains the result table.</summary>
        /// <returns>A result table.</returns>
        internal ItemList<DataRow2> GetRows()
        {
            return this.pageRows;
        }

        /// <summary>Sets the result table.</summary>
        /// <param name="e">The result table.</param>
        internal void ReplaceRows(ItemList<DataRow2> e)
        {
            this.pageRows = e;
        }

        /// <summary>
        /// Returns the number of rows received in the current page.
        /// </summary>
        /// <returns>The number of rows or zero if the size is unknown</returns>
        public override int GetFetchOffset()
        {
            if (this.pageRows != null)
            {
                return this.pageRows.Size();
            }
            return 0;
        }

        /// <summary>
        /// Initializes the state of the result set based on the metadata.
        /// </summary>
        protected internal void BuildColumnBindings()
        {
            Hashtable hashtable = null;
            // Only an indexed first row provides the name-to-position table; otherwise every
            // column falls back to a name mapping.
            if (this.pageRows != null && this.pageRows.Size() > 0 && ((MirorelItemView)this.pageRows.Get(0)).IsIndexed())
            {
                hashtable = ((MirorelItemView)this.pageRows.Get(0)).GetHashtable();
            }
            if (this.statement == null)
            {
                // With no statement there are no columns, so an empty array keeps the lookups by
                // index consistent.
                this.columnBindings = new PagedResultSet.ColumnBinding[0];
                return;
            }
            this.columnBindings = new PagedResultSet.ColumnBinding[this.statement.GetColumns().Size()];
            int i = 0;
            while (i < this.statement.GetColumns().Size())
            {
                PagedResultSet.ColumnBinding bc = new PagedResultSet.ColumnBinding();
                SqlColumnMeta metadata = this.statement.GetColumns().Get(i).GetMetadata();
                if (hashtable != null && metadata.OriginalName != null)
                {
                    string text;
                    if (!this.bareNames && this.qualifyColumns && metadata.Formula == null)
                    {
                        text = (this.useTableAlias ? metadata.GetInfo().GetTableAlias() : metadata.GetInfo().GetTableName()) + "." + metadata.OriginalName;
                        // Lookup keys are lower-cased first; the exact original name is tried only
                        // if the lower-case key is missing.
                        text = text.ToLower();
                    }
                    else
                    {
                        text = metadata.OriginalName.ToLower();
                    }
                    object obj = null;
                    if (hashtable.ContainsKey(text))
                    {
                        obj = hashtable[text];
                    }
                    else
                    {
                        if (hashtable.ContainsKey(metadata.OriginalName))
                        {
                            obj = hashtable[metadata.OriginalName];
                        }
                    }
                    if (obj != null)
                    {
                        bc.ResultIndex = (int)obj;
                    }
                    else
                    {
                        // An unmatched column gets -1 and reads as null, because Mapping stays
                        // unset on this path.
                        bc.ResultIndex = -1;
                    }
                }
                else
                {
                    bc.ResultIndex = -1;
                    string fieldName;
                    if (this.qualifyColumns)
                    {
                        string text2 = metadata.GetInfo().GetTableName();
                        // If the column has no table name, the statement's table is used, so the
                        // qualified name still has a prefix.
                        if (text2 == null)
                        {
                            SqlTable table = this.statement.GetTable();
                            if (table != null)
                            {
                                text2 = table.GetName();
                            }
                        }
                        fieldName = text2 + "." + metadata.OriginalName;
                    }
                    else
                    {
                        fieldName = metadata.OriginalName;
                    }
                    if (fieldName != null)
                    {
                        fieldName = StringUtil.DecodeXmlName(fieldName, true);
                        if (metadata != null)
                        {
                            bc.Mapping = MirorelHelpers.ParseMirorelName(fieldName);
                            // If the name cannot be parsed, the column's OriginalName is rewritten
                            // on the shared metadata and parsed again.
                            if (bc.Mapping == null)
                            {
                                metadata.OriginalName = StringUtil.EncodeXmlName(metadata.OriginalName);
                                bc.Mapping = MirorelHelpers.ParseMirorelName(metadata.OriginalName);
                            }
                        }
                    }
                }
                this.columnBindings[i] = bc;
                i++;
            }
        }


        /// <summary>
        /// Acquire the next page data and regard it as the current page. 
        /// Returns False if there are no tuples.
        /// </summary>
        /// <returns>False when the data doesn't exist.</returns>
        private bool LoadNextPage()
        {
            // The page number is advanced before the cache is checked, so it names the page about
            // to become current.
            this.pageNumber++;

            int previousCount;
            ItemList<DataRow2> page;
            // Pages already cached are replayed without fetching, together with their own
            // bindings.
            if (this.pageCache != null && this.pageNumber < this.pageCache.GetPageCount())
            {
                PagedResultSet.CachedPage bg = (PagedResultSet.CachedPage)((object)this.pageCache.GetPage(this.pageNumber));
                this.columnBindings = bg.Columns;
                this.rowOffset += (this.pageRows == null) ? 0 : this.pageRows.Size();
                this.pageRows = bg.Rows;
                this.RowIndex = 0;
                return true;
            }

            // The size of the page being left is captured before the list is cleared, so rowOffset
            // can be advanced by it.
            previousCount = ((this.pageRows == null) ? 0 : this.pageRows.Size());
            if (this.pageRows != null && this.pageCache == null)
            {
                // Without a cache, the old rows are cleared in place; a cached page keeps its
                // list.
                this.pageRows.Clear();
            }
            page = this.FetchNextPage();
            if (page == null)
            {
                // At the end of the data, an empty page is left in place so that later reads see
                // no rows instead of stale ones.
                this.pageRows = new ItemList<DataRow2>();
                this.RowIndex = 0;
                return false;
            }
            this.rowOffset += previousCount;
            this.pageRows = page;
            if (page.Size() == 0)
            {
                // Empty pages are skipped by recursion. The previous count is already added and the
                // empty page is current, so the recursion adds nothing for it.
                return this.LoadNextPage();
            }
            // Each fetched page may differ in its indexing, so the bindings are rebuilt per page.
            this.BuildColumnBindings();
            this.RowIndex = 0;
            if (this.pageCache != null)
            {
                this.pageCache.AddPage(new PagedResultSet.CachedPage(this.columnBindings, this.pageRows));
            }
            return true;
        }

        /// <summary>Acquires the result table in the next page.</summary>
        /// <returns>A result table in the next page.</returns>
        private ItemList<DataRow2> FetchNextPage()
        {
            if (this.pageSource == null)
            {
                return null;
            }
            try
            {
                if (!this.pageSource.MoveNext())
                {
                    return null;
                }
                // Watchers are told only after the source confirms that another page exists.
                for (int i = 0; i < this.pageWatchers.Size(); i++)
                {
                    this.pageWatchers.Get(i).OnNextPage();
                }
                return this.pageSource.FetchRows();
            }
            catch (Exception e)
            {
                // The error is logged before it is rethrown.
                this.connection.WriteLog("Error: " + StringUtil.GetExceptionMessage(e), 0);
                throw new MirorelException("", MailException.GetMessage(e));
            }
        }

        private object ReadBinaryValue(IValueResolver e, ColumnInfo i, int l, string p)
        {
            object obj;
            // The cache holds one row at a time; moving to another absolute row discards all
            // cached columns.
            if (this.cachedValues == null || this.cachedRowIndex != this.CountRemaining())
            {
                this.cachedValues = new object[this.GetColumnCount()];
            }
            else
            {
                obj = this.cachedValues[l];
                if (obj is byte[])
                {
                    return obj;
                }
                if (obj == DBNull.Value)
                {
                    return null;
                }
            }
            DataRow2 row = RecordFactory.CreateEmptyRecord();
            row.SetAttributeValue("Value", p);
            obj = e.Resolve(this.connection, i, row);
            this.cachedRowIndex = this.CountRemaining();
            this.cachedColumnIndex = l;
            if (obj != null)
            {
                MemoryStream memoryStream = new MemoryStream();
                ByteStream2 stream = (ByteStream2)obj;
                // Copies the stream in 1 KB chunks until a read returns 0 or less, then closes it.
                byte[] array = new byte[1024];
                for (; ; )
                {
                    int num = stream.Read(array, 0, 1024);
                    if (num <= 0)
                    {
                        break;
                    }
                    memoryStream.Write(array, 0, num);
                }
                stream.Close();
                obj = memoryStream.ToArray();
            }
            // Null is stored as DBNull.Value so that the next read of this cell returns null
            // without resolving again.
            this.cachedValues[l] = ((obj == null) ? DBNull.Value : obj);
            return obj;
        }

        private void ReleaseBinaryCache()
        {
            if (binaryStream != null)
            {
                try
                {
                    binaryStream.Close();
                }
                catch (Exception)
                {
                }
                finally
                {
                    this.binaryStream = null;
                }
            }
            this.cachedRowIndex = -1;
            this.cachedColumnIndex = -1;
            this.cachedValues = null;
        }

        /// <summary>
        /// Expresses information for generating results from column metadata.
        /// </summary>
        internal sealed class ColumnBinding
        {
            /// <summary>
            /// -1 means the value is found by name through Mapping instead of by position.
            /// </summary>
            public int ResultIndex;
            public ConnectionOptions Mapping;
        }

        /// <summary>
        /// Expresses the structure to store in the cache.
        /// </summary>
        internal sealed class CachedPage : App.Messaging.CachedPage
        {
            public PagedResultSet.ColumnBinding[] Columns;
            public ItemList<DataRow2> Rows;
            /// <summary>
            /// Captured at construction, so GetSize keeps reporting the row count after Evict drops
            /// the rows.
            /// </summary>
            private int size;

            /// <summary>Initializes a new instance.</summary>
            /// <param name="e">Information for generating results from column metadata.</param>
            /// <param name="i">The result table.</param>
            public CachedPage(PagedResultSet.ColumnBinding[] e, ItemList<DataRow2> i)
            {
                this.Columns = e;
                this.Rows = i;
                this.size = i.Size();
            }

            /// <summary>Clears this instance.</summary>
            public override void Evict()
            {
                this.Rows = null;
            }

            /// <summary>Returns the number of elements.</summary>
            /// <returns>Returns the number of elements.</returns>
            public override int GetSize()
            {
                return this.size;
            }
        }
    }
}
