/*
 * Rewrites parsed SQL queries using table metadata, clearing DISTINCT and removing GROUP BY
 * entries depending on which selected columns are key columns. SqlQueryOptimizer is a visitor:
 * statement visits do the rewriting, while condition and table visits reach EXISTS and IN
 * subqueries, nested query tables and joined tables. Each subquery goes to a new optimizer that
 * shares the same metadata. Failures in a metadata lookup or a subquery are caught and leave that
 * part of the query unchanged.
 */
namespace App.ConnectionSettings
{
    using EvdeFen.Sql;
    using System;

    internal sealed class SqlQueryOptimizer : ISqlQueryVisitor
    {
        /// <summary>
        /// Source of per-table column descriptions, passed unchanged to every nested optimizer.
        /// </summary>
        private IDataMetadata metadata;

        public SqlQueryOptimizer(IDataMetadata metadata)
        {
            this.metadata = metadata;
        }

        public void Visit(SqlColumn column)
        {
        }

        /// <summary>
        /// Only EXISTS and IN-select conditions carry a subquery; for any other condition subQuery
        /// stays null and nothing happens.
        /// </summary>
        public void Visit(SqlConditionNode condition)
        {
            SqlQueryStatement subQuery = null;
            if (condition is SqlConditionExists)
            {
                SqlConditionExists exists = (SqlConditionExists)condition;
                subQuery = exists.GetSubQuery();
            }
            if (condition is SqlConditionInSelect)
            {
                SqlConditionInSelect select = (SqlConditionInSelect)condition;
                subQuery = select.GetRightQuery();
            }
            if (subQuery != null)
            {
                // An exception thrown while optimizing the subquery is swallowed, so the outer
                // query continues to be processed.
                try
                {
                    subQuery.Accept(new SqlQueryOptimizer(this.metadata));
                }
                catch (Exception)
                {
                }
            }
        }

        public void Visit(SqlStatement statement)
        {
            SqlSelectStatement selectStatement;
            if (statement is SqlSelectStatement)
            {
                SqlCollection<SqlColumn> coll;
                ColumnInfo[] columnInfos;
                selectStatement = (SqlSelectStatement)statement;
                // Work is done only when the select is DISTINCT or grouped, and
                // SqlCollectionUtils.H on the select list returns false.
                if ((selectStatement.IsDistinct() || 0 != selectStatement.GetGroupBy().Size()) && !SqlCollectionUtils.H(selectStatement.GetColumns()))
                {
                    SqlTable table;
                    coll = new SqlCollection<SqlColumn>();
                    table = statement.GetTable();
                    // Metadata is looked up only for a source table; for any other table the
                    // statement is left as it is.
                    if (!table.IsSourceTable())
                    {
                        return;
                    }
                    // If the lookup throws, columnInfos stays empty, so num is 0 and the comparer
                    // matches no columns.
                    columnInfos = new ColumnInfo[0];
                    try
                    {
                        columnInfos = this.metadata.GetTableMetadata(table.GetCatalog(), table.GetSchema(), table.GetName());
                    }
                    catch (Exception)
                    {
                    }
                    // num counts the key columns the table metadata reports.
                    int num = 0;
                    foreach (ColumnInfo info2 in columnInfos)
                    {
                        if (info2.GetIsKey())
                        {
                            num++;
                        }
                    }
                    ISqlElementComparable<SqlColumn> keyComparer = new ColumnKeyComparer<SqlColumn>(columnInfos);
                    SqlUtilities.FetchElement<SqlColumn>(statement.GetColumns(), coll, keyComparer);
                    // DISTINCT is cleared only when FetchElement put nothing in coll and the
                    // select list has exactly as many columns as the table has keys; a table with
                    // two key columns and a two-column select list with coll empty loses DISTINCT.
                    if ((coll.Size() == 0) && (num == statement.GetColumns().Size()))
                    {
                        selectStatement.SetDistinct(false);
                    }
                    SqlCollection<SqlColumn> coll2 = new SqlCollection<SqlColumn>();
                    SqlCollection<SqlExpression> newGroupBy = new SqlCollection<SqlExpression>();
                    // Each GROUP BY entry is tested alone: coll2 holds at most that one column,
                    // and coll is cleared so earlier results do not carry over.
                    for (int i = 0; i < selectStatement.GetGroupBy().Size(); i++)
                    {
                        coll2.Clear();
                        coll.Clear();
                        SqlExpression item = selectStatement.GetGroupBy().Get(i);
                        if (item is SqlColumn)
                        {
                            coll2.Add((SqlColumn)item);
                        }
                        // Non-column expressions are not checked against key metadata and are
                        // always kept.
                        if (0 == coll2.Size())
                        {
                            newGroupBy.Add(item);
                            continue;
                        }
                        SqlUtilities.FetchElement<SqlColumn>(coll2, coll, keyComparer);
                        // A column entry is kept only when FetchElement returns something for it;
                        // otherwise it is left out of the new clause.
                        if (coll.Size() > 0)
                        {
                            newGroupBy.Add(item);
                        }
                    }
                    // The clause is replaced only when at least one entry was dropped, and the
                    // GetEachGroupBy setting is carried over.
                    if (newGroupBy.Size() != selectStatement.GetGroupBy().Size())
                    {
                        selectStatement.SetGroupByClause(newGroupBy, selectStatement.GetEachGroupBy());
                    }
                }
            }
        }

        /// <summary>
        /// A nested query gets its own optimizer, while a nested join and the next joined table are
        /// visited recursively on this instance, so the whole join chain is walked.
        /// </summary>
        public void Visit(SqlTable table)
        {
            if (table.IsNestedQueryTable())
            {
                SqlQueryStatement query = table.GetQuery();
                try
                {
                    query.Accept(new SqlQueryOptimizer(this.metadata));
                }
                catch (Exception)
                {
                }
            }
            if (table.IsNestedJoinTable())
            {
                SqlTable nestedJoin = table.GetNestedJoin();
                this.Visit(nestedJoin);
            }
            if (table.HasJoin())
            {
                SqlJoin join = table.GetJoin();
                this.Visit(join.GetTable());
            }
        }

        /// <summary>
        /// Holds the table's ColumnInfo array, which is empty when the metadata lookup failed.
        /// </summary>
        internal sealed class ColumnKeyComparer<TColumn> : ISqlElementComparable<TColumn> where TColumn: SqlColumn
        {
            private readonly ColumnInfo[] columns;

            public ColumnKeyComparer(ColumnInfo[] columns)
            {
                this.columns = columns;
            }

            /// <summary>
            /// Returns -1 only for a SqlGeneralColumn whose name matches a key column in the
            /// metadata; any other column type, unknown name or non-key column gives 0.
            /// </summary>
            public int CompareTo(TColumn column)
            {
                if (!(column is SqlGeneralColumn))
                {
                    return 0;
                }
                ColumnInfo info = this.FindColumn(column.GetColumnName());
                if (null == info)
                {
                    return 0;
                }
                if (!info.GetIsKey())
                {
                    return 0;
                }
                return -1;
            }

            /// <summary>
            /// Linear search returning the first ColumnInfo whose name matches by StringHelper.tH,
            /// or null when none does, including when the array is empty.
            /// </summary>
            private ColumnInfo FindColumn(string name)
            {
                ColumnInfo[] columns = this.columns;
                for (int i = 0; i < columns.Length; i++)
                {
                    ColumnInfo info = columns[i];
                    if (StringHelper.tH(name, info.GetColumnName()))
                    {
                        return info;
                    }
                }
                return null;
            }
        }
    }
}
