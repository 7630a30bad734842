/*
 * Base for rewriters that derive a replacement statement and a column map from a
 * QueryCapabilityAnalyzer. Subclasses implement BuildStatement and BuildColumnMap, and
 * GetStatement and GetColumnMap call them on first use and keep the result. CreateRewriter picks
 * the subclass from the analyzer's minimum rank. CreateSingleColumnResult handles a select with no
 * table and a single column, and MakeUniqueAlias draws from a static counter shared by every
 * rewriter.
 */
namespace App.Messaging {
    using System;
    
    
    internal abstract class QueryRewriter
    {
        
        private QueryCapabilityAnalyzer context;
        
        private EvdeFen.Sql.SqlQueryStatement statement;
        
        private QueryRewriter.ColumnMap columnMap;
        
        protected abstract EvdeFen.Sql.SqlQueryStatement BuildStatement(QueryCapabilityAnalyzer context);
        
        protected abstract QueryRewriter.ColumnMap BuildColumnMap(QueryCapabilityAnalyzer context);
        
        public QueryRewriter(QueryCapabilityAnalyzer context)
        {
            this.context = context;
        }
        
        public static EvdeFen.Sql.IResultSet CreateSingleColumnResult(EvdeFen.Sql.SqlParser parser)
        {
            EvdeFen.Sql.SqlQueryStatement select = parser.GetSelect();
            // Only a select with no table and exactly one column gets a result; anything else
            // yields null.
            if (((select == null) 
                        || (select.GetTable() != null))) {
                return null;
            }
            EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlColumn> columns = select.GetColumns();
            if ((columns.Size() != 1)) {
                return null;
            }
            return ConstantColumnRewriter.WrapConstantColumn(columns.Get(0));
        }
        
        public EvdeFen.Sql.SqlQueryStatement GetStatement()
        {
            // If BuildStatement returns null, nothing is kept and the next call builds again.
            if ((this.statement == null)) {
                this.statement = this.CreateStatement();
            }
            return this.statement;
        }
        
        protected QueryRewriter.ColumnMap GetColumnMap()
        {
            if ((columnMap == null)) {
                columnMap = this.CreateColumnMap();
            }
            return columnMap;
        }
        
        protected static string MakeUniqueAlias(string prefix)
        {
            // The counter starts at 1 and is shared by all rewriters, so prefix 'T' gives 'T1' on
            // the first call and 'T2' on the next.
            return (prefix + QueryRewriter.aliasCounter++);
        }
        
        private QueryRewriter.ColumnMap CreateColumnMap()
        {
            return this.BuildColumnMap(context);
        }
        
        private EvdeFen.Sql.SqlQueryStatement CreateStatement()
        {
            return this.BuildStatement(context);
        }
        
        public static QueryRewriter CreateRewriter(QueryCapabilityAnalyzer context)
        {
            // Each rank listed has its own rewriter. Full, which minimumRank keeps when no key of
            // the rank map compares lower, gets FinalRewriter, and ranks not listed here, None
            // among them, fall back to SelectListRewriter.
            switch (context.GetMinimumRank()) {
                case EvdeFen.Sql.OperationRank.Where:
                    return new ExtendedSelectListRewriter(context);
                case EvdeFen.Sql.OperationRank.Join:
                    return new ConstantColumnRewriter(context);
                case EvdeFen.Sql.OperationRank.Grouping:
                    return new JoinConstantRewriter(context);
                case EvdeFen.Sql.OperationRank.Having:
                    return new HavingClauseRewriter(context);
                case EvdeFen.Sql.OperationRank.OrderBy:
                    return new HavingPassthroughRewriter(context);
                case EvdeFen.Sql.OperationRank.Offset:
                    return new FilterRewriter(context);
                case EvdeFen.Sql.OperationRank.Limit:
                    return new ProjectionRewriter(context);
                case EvdeFen.Sql.OperationRank.SubSelect:
                    return new OrderRewriter(context);
                case EvdeFen.Sql.OperationRank.Union:
                    return new DistinctRewriter(context);
                case EvdeFen.Sql.OperationRank.SelectListItem:
                    return new GroupRewriter(context);
                case EvdeFen.Sql.OperationRank.Full:
                    return new FinalRewriter(context);
            }
            return new SelectListRewriter(context);
        }
        
        private static int aliasCounter = 1;
        
        /// Reference resolver for companion SELECT operations that need to execute against the local data store.
        public sealed class ColumnMap
        {
            
            /// Adds a reference entry.
            /// <param name="expr">Expression that is root to the sub tree that should be remote</param>
            /// <param name="columns">Referenced remote columns</param>
            public void AddMapping(EvdeFen.Sql.SqlExpression expr, EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlColumn> columns)
            {
                // Keyed by the expression object given here; GetMapping finds an entry only when
                // the column it is asked for matches one of these keys.
                this.mappings.Put(expr, columns);
            }
            
            /// Returns referenced local columns for a given remote column
            /// <param name="searchColumn">The column the referenced columns should belong to</param>
            /// <returns>Collection containing the referenced local columns</returns>
            public EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlColumn> GetMapping(EvdeFen.Sql.SqlColumn searchColumn)
            {
                // A missing entry gives null rather than an empty collection.
                if ((this.mappings.Contains(searchColumn) == false)) {
                    return null;
                }
                return this.mappings.Get(searchColumn);
            }
            
            private KeyValueMap<EvdeFen.Sql.SqlExpression, EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlColumn>> mappings = new KeyValueMap<EvdeFen.Sql.SqlExpression, EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlColumn>>();
        }
    }
}
