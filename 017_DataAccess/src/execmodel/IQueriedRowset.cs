/*
 * Rowset produced by a query: initialized with limit, offset, fetch size and optimization cache
 * size, then prepared from a compilation result with a source buffer offset and left-side
 * metadata. It is fetched forward, can be joined with another rowset, and exposes its rows,
 * affected count and metadata.
 */
using EvdeFen.Sql;
using MelmeTro.core.j2cs;

namespace execmodel
{
    // closeNext who have called close to previous statement.
    public interface IQueriedRowset
    {
        void Initialize(int limit, int offset, int fetchSize, int optimizationCacheSize);
        IRowSet DataSet();
        int AffectedRows();
        void Prepare(ICompilationResult compilation, int sourceBufferOffset, ColumnInfo[] leftSourceMetaData);
        void Close(bool closeNext);
        void JoinRowset(IQueriedRowset join);
        bool FetchNext(bool fromBeginning);
        /// <summary>
        /// This overload takes the left side's joined rows and returns a list of rows; GetMissed
        /// returns a separate row list.
        /// </summary>
        JavaArrayList<IRow> FetchNext(JavaArrayList<IRow> leftJoinedRows);

        JavaArrayList<IRow> GetMissed();
        int GetColumnCount();
        ColumnInfo[] MetaData();
        bool CacheNextSourceBlock(bool topCaching);
        bool IsBlockOptimizationPossible();
        bool IsInnerJoining();
        void AddNextPageWatcher(INextPageWatcher watcher);
        IRow CreateEmptySource(IRow pseudoRow);
    }
}
