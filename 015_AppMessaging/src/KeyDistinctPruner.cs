/*
 * Rewrites SELECT statements in place using table metadata: the statement visitor reads the key
 * flags of the source table's columns and, through KeyColumnComparer and
 * SqlUtilities.FetchElement, decides whether to clear DISTINCT and which GROUP BY entries to keep.
 * The table and condition visitors reach nested queries, nested joins, joined tables and EXISTS or
 * IN subqueries, and each is rewritten by a fresh pruner sharing the same metadata. Exceptions
 * from nested rewrites and metadata lookups are caught and discarded, so a failing part stays
 * unchanged while the rest of the query is still processed.
 */
using System;

using EvdeFen.Sql;

namespace App.Messaging
{
    /// A visitor that uses the key columns of the queried table to drop a redundant DISTINCT and prune GROUP BY entries.
    internal sealed class KeyDistinctPruner : ISqlQueryVisitor
    {
        /// The metadata of queried datasource.
        private IDataMetadata metadata;
        /// Initializes the visitor.
        public KeyDistinctPruner(IDataMetadata metadata)
        {
            this.metadata = metadata;
        }
        /// Visits a table and changes the internal query.
        public void Visit(SqlTable table)
        {
            if (table.IsNestedQueryTable())
            {
                SqlQueryStatement query = table.GetQuery();
                try
                {
                    // A new pruner with the same metadata rewrites the nested query; any exception
                    // it throws is discarded, and the walk still goes on to the nested join and
                    // join checks below.
                    query.Accept(new KeyDistinctPruner(metadata));
                }
                catch (Exception)
                {
                }
            }
            if (table.IsNestedJoinTable())
            {
                SqlTable nestedJoin = table.GetNestedJoin();
                // Recursing through Visit(SqlTable) lets a chain of nested joins and their joined
                // tables be walked to any depth.
                Visit(nestedJoin);
            }
            if (table.HasJoin())
            {
                SqlJoin join = table.GetJoin();
                Visit(join.GetTable());
            }
        }
        /// Visits an SQL statement and changes the SELECT statement.
        public void Visit(SqlStatement statement)
        {
            if (!(statement is SqlSelectStatement))
            {
                return;
            }
            SqlSelectStatement select = (SqlSelectStatement)statement;
            // With no DISTINCT and an empty GROUP BY there is nothing to prune, so the statement
            // is left unchanged.
            if (!select.IsDistinct() && select.GetGroupBy().Size() == 0)
            {
                return;
            }
            if (SqlQueryAnalyzer.HasAggregateColumn(select.GetColumns()))
            {
                return;
            }
            SqlCollection<SqlColumn> matches = new SqlCollection<SqlColumn>();
            SqlTable sourceTable = statement.GetTable();
            // Only a source table has metadata to look up; any other kind of table leaves the
            // statement unchanged.
            if (!sourceTable.IsSourceTable())
            {
                return;
            }
            // Starting empty means a failed metadata lookup yields zero key columns, e.g. a
            // two-column SELECT then keeps its DISTINCT because 0 does not equal 2.
            ColumnInfo[] columns = new ColumnInfo[0];
            try
            {
                columns = metadata.GetTableMetadata(sourceTable.GetCatalog(), sourceTable.GetSchema(), sourceTable.GetName());
            }
            catch (Exception)
            {
            }
            int keyCount = 0;
            foreach (ColumnInfo column in columns)
            {
                if (column.GetIsKey())
                {
                    keyCount++;
                }
            }
            ISqlElementComparable<SqlColumn> comparer = new KeyColumnComparer<SqlColumn>(columns);
            SqlUtilities.FetchElement(select.GetColumns(), matches, comparer);
            // DISTINCT is cleared only when FetchElement put nothing into matches and the table's
            // key-column count equals the number of selected columns, e.g. 2 key columns and 2
            // selected columns.
            if (matches.Size() == 0 && keyCount == select.GetColumns().Size())
            {
                select.SetDistinct(false);
            }
            SqlCollection<SqlColumn> groupColumns = new SqlCollection<SqlColumn>();
            SqlCollection<SqlExpression> groupBy = new SqlCollection<SqlExpression>();
            // Builds a new GROUP BY list: entries that are not SqlColumn are kept as they are,
            // while a column entry is kept only when FetchElement returns a match for it alone.
            for (int i = 0; i < select.GetGroupBy().Size(); i++)
            {
                // Both collections are reused for every entry, so clearing them keeps one entry's
                // results from affecting the next.
                groupColumns.Clear();
                matches.Clear();
                SqlExpression expression = select.GetGroupBy().Get(i);
                if (expression is SqlColumn)
                {
                    groupColumns.Add((SqlColumn)expression);
                }
                if (groupColumns.Size() == 0)
                {
                    groupBy.Add(expression);
                    continue;
                }
                SqlUtilities.FetchElement(groupColumns, matches, comparer);
                if (matches.Size() > 0)
                {
                    groupBy.Add(expression);
                }
            }
            // The clause is replaced only when at least one entry was dropped, and the existing
            // GetEachGroupBy value is passed through unchanged.
            if (groupBy.Size() != select.GetGroupBy().Size())
            {
                select.SetGroupByClause(groupBy, select.GetEachGroupBy());
            }
        }
        /// Visits a column.
        public void Visit(SqlColumn column)
        {
        }
        /// Visits a condition and changes the sub query.
        public void Visit(SqlConditionNode condition)
        {
            // Only EXISTS and IN (SELECT ...) conditions carry a subquery here; any other
            // condition returns without change.
            SqlQueryStatement subQuery = null;
            if (condition is SqlConditionExists)
            {
                subQuery = ((SqlConditionExists)condition).GetSubQuery();
            }
            if (condition is SqlConditionInSelect)
            {
                subQuery = ((SqlConditionInSelect)condition).GetRightQuery();
            }
            if (subQuery == null)
            {
                return;
            }
            try
            {
                subQuery.Accept(new KeyDistinctPruner(metadata));
            }
            catch (Exception)
            {
            }
        }
        /// Determines whether a SQL element is a key column or not.
        internal sealed class KeyColumnComparer<T> : ISqlElementComparable<T> where T : SqlColumn
        {
            /// The metadata of columns.
            private readonly ColumnInfo[] columns;
            /// Initializes the comparator.
            public KeyColumnComparer(ColumnInfo[] columns)
            {
                this.columns = columns;
            }
            /// Compares the column to determine if it is a key column.
            public int CompareTo(T column)
            {
                // Returns -1 only for a SqlGeneralColumn whose name matches a column flagged as
                // key in the metadata, and 0 for other column types, unknown names and non-key
                // columns.
                if (!(column is SqlGeneralColumn))
                {
                    return 0;
                }
                ColumnInfo info = FindColumn(column.GetColumnName());
                if (info == null)
                {
                    return 0;
                }
                if (!info.GetIsKey())
                {
                    return 0;
                }
                return -1;
            }
            /// Retrieves column information by column name.
            private ColumnInfo FindColumn(string name)
            {
                // The first column whose name satisfies StringUtil.EqualsIgnoreCase wins; null means no column
                // matched.
                foreach (ColumnInfo info in columns)
                {
                    if (StringUtil.EqualsIgnoreCase(name, info.GetColumnName()))
                    {
                        return info;
                    }
                }
                return null;
            }
        }
    }
}
