using System.Collections.Generic;
using EvdeFen.Sql;
using MelmeTro.core.j2cs;

namespace DataAccess
{
    /// <summary>
    /// Represents the result of the analysis of the compatibility of a query with 
    /// capabilities of a given <see cref="SQLDataAdapter"/> instance.
    /// </summary>
    internal sealed class QueryEvaluationResult3 : IQueryEvaluationResult
    {
        /// <summary>
        /// A rank is present only after something of that rank has been recorded. An absent key
        /// means the data source can run that operation natively.
        /// </summary>
        internal App.Messaging.KeyValueMap<OperationRank, App.Messaging.ItemList<object>> OperationsByRank = new App.Messaging.KeyValueMap<OperationRank, App.Messaging.ItemList<object>>();
        private ResultInfo resultInfo = ResultInfo.Partial;

        /// <summary>
        /// Creates new <see cref="QueryEvaluationResult3"/>.
        /// </summary>
        /// <param name="query">Query to evaluate against capabilities of the associated instance of 
        /// <see cref="SQLDataAdapter"/>.</param>
        public QueryEvaluationResult3(SQLQuery query)
        {
            // The analysis runs once, here, so every getter reports what was collected when the
            // object was built.
            CollectOperations(query);
        }

        /// <summary>
        /// Returns the result of the evalution.
        /// </summary>
        /// <returns>Result of evaluation.</returns>
        /// <seealso cref="ResultInfo"/>.
        public ResultInfo GetResultInfo()
        {
            return resultInfo;
        }

        /// <summary>
        /// Returns the query constructed from portions of the query that are compatible
        /// with capabilities of the associated <see cref="SQLDataAdapter"/>.
        /// </summary>
        public SQLQuery GetExecutableQuery()
        {
            return null as SQLQuery;
        }

        /// <summary>
        /// Returns the collection of the query elements that remain unexecuted in case 
        /// full query cannot be executed and no executable query is returned from 
        /// GetExecutableQuery method.
        /// </summary>
        public App.Messaging.ItemList<object> GetUnsupportedElements()
        {
            return null as App.Messaging.ItemList<object>;
        }

        /// <summary>
        /// Returns the collection of the execution tips that can be used to optimize query 
        /// execution. For example, adding primary key filters can greatly speed up data
        /// retrieval in case the underlying system supports efficient filtering by  key.
        /// </summary>
        /// <returns>Hash table with reasons(causes) as keys and corresponding tips as values.</returns>
        public JavaHashtable<object, object> GetExecutionTips()
        {
            return null as JavaHashtable<object, object>;
        }

        /// <summary>
        /// Returns the hash table containing pairs of &lt;<see cref="EvdeFen.Sql.OperationRank"/>,collection of the operations unsupported  by the capabilities of associated data adapter&gt;.
        /// </summary>
        /// <returns>Hash table containing unsupported operations.</returns>
        public App.Messaging.KeyValueMap<OperationRank, App.Messaging.ItemList<object>> GetUnsupportedOperations()
        {
                // This returns the live map rather than a copy, so callers see the same lists the
                // analysis filled.
                return
                        OperationsByRank as
                        App.Messaging.KeyValueMap<OperationRank, App.Messaging.ItemList<object>>;
        }

        /// <summary>
        /// Performs the query analysis
        /// </summary>
        /// <param name="query">Query to be analyzed.</param>
        protected internal void CollectOperations(SQLQuery query)
        {
            object obj = query.GetQuery();
            SqlStatement stmt = null;
            // If there is no select, the map stays empty and the result is left as Partial.
            bool noSelect = (obj as SqlParser).GetSelect() == null;

            if (noSelect)
            {
                return;
            }
            stmt = ((SqlParser)obj).GetSelect();
            noSelect = !((stmt as SqlQueryStatement) is SqlSelectStatement);
            // Only a select statement exposes its table list. The main table below is checked for
            // any query statement.
            if (!noSelect)
            {
                object select_stmt = (SqlSelectStatement)(stmt as SqlQueryStatement);
                // subselects in FROM clause
                using (IEnumerator<SqlTable> tables = (select_stmt as SqlSelectStatement).GetTables().GetEnumerator())
                {
                    while (tables.MoveNext())
                    {
                        SqlTable oTable = tables.Current;
                        ISqlCloneable it = oTable;
                        // Nested join tables and function-value tables cannot be read directly, so
                        // they are recorded for the gateway to produce.
                        if (!IsPlainTable(oTable as SqlTable))
                        {
                            this.AddUnsupported((SqlTable)it, OperationRank.SubSelect);
                        }
                    }
                }
            }
            
            // The primary table is checked separately from the table list, so the same non-plain
            // table may be recorded twice.
            if (!IsPlainTable((stmt as SqlQueryStatement).GetTable()))
            {
                this.AddUnsupported((stmt as SqlQueryStatement).GetTable(), OperationRank.SubSelect);
            }
            object joins = (stmt as SqlQueryStatement).GetJoins();
            using (IEnumerator<SqlJoin> joinItems = ((SqlCollection<SqlJoin>)joins).GetEnumerator())
            {
                while (joinItems.MoveNext())
                {
                    object oJoin = joinItems.Current;
                    // Every join is recorded whatever its type, so the gateway always performs
                    // joins itself.
                    this.AddUnsupported(oJoin as SqlJoin, OperationRank.Join);
                }
            }
            
            if ((stmt as SqlQueryStatement).GetCriteria() != null)
            {
                if (!IsSupportedCondition((stmt as SqlQueryStatement).GetCriteria()))
                {
                    // The criteria are evaluated as one tree. A single unsupported node marks the
                    // entire WHERE clause, with no element attached.
                    this.AddUnsupported(null, OperationRank.Where);
                }
            }
            if ((stmt as SqlQueryStatement).GetGroupBy() != null)
            {
                using (IEnumerator<SqlExpression> groupItems = (stmt as SqlQueryStatement).GetGroupBy().GetEnumerator())
                {
                    while (groupItems.MoveNext())
                    {
                        SqlExpression oExpr = (SqlExpression)groupItems.Current;
                        // Each grouping expression is recorded on its own, in clause order, so the
                        // gateway can group by the same keys.
                        this.AddUnsupported(oExpr as SqlExpression, OperationRank.Grouping);
                    }
                }
            }
            
            // Only a select statement has a HAVING clause, and it is recorded as a whole.
            if ((stmt as SqlQueryStatement) is SqlSelectStatement && ((SqlSelectStatement)(stmt as SqlQueryStatement)).GetHavingClause() != null)
            {
                this.AddUnsupported(null, OperationRank.Having);
            }
            if ((stmt as SqlQueryStatement).GetOrderBy() != null)
            {
                using (IEnumerator<SqlOrderSpec> orderItems = (object)(stmt as SqlQueryStatement).GetOrderBy().GetEnumerator() as SqlCollectionEnum<SqlOrderSpec>)
                {
                    while (orderItems.MoveNext())
                    {
                        object oOrderSpec = orderItems.Current;
                        // Order specs are kept in clause order, since their order sets the sort
                        // priority.
                        this.AddUnsupported((SqlOrderSpec)oOrderSpec, OperationRank.OrderBy);
                    }
                }
            }
            
            // The limit and offset expressions are stored themselves, so the gateway can evaluate
            // them after it sorts.
            if (((SqlQueryStatement)stmt).GetLimitExpr() != null)
            {
                this.AddUnsupported(((SqlQueryStatement)stmt).GetLimitExpr(), OperationRank.Limit);
            }
            if ((stmt as SqlQueryStatement).GetOffsetExpr() != null)
            {
                this.AddUnsupported((stmt as SqlQueryStatement).GetOffsetExpr(), OperationRank.Offset);
            }
        }

        /// <summary>
        /// A table is plain unless it is a nested join or a function-value table.
        /// </summary>
        private bool IsPlainTable(SqlTable table)
        {
            if (table.IsNestedJoinTable())
            {
                return false;
            }
            if (table.IsFunctionValueTable())
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// An AND chain is supported only if every operand is supported, so the check recurses into
        /// both sides. Any other logical operator makes the whole node unsupported. Leaf criteria
        /// pass only for EQUAL or LIKE. Any other node type counts as supported. For example, "a =
        /// 1 AND b LIKE 'x%'" passes, while "a = 1 OR b = 2" and "a &gt; 1" fail.
        /// </summary>
        private bool IsSupportedCondition(SqlConditionNode node)
        {
            if (node is SqlCondition)
            {
                object oc = ((SqlCondition)node);
                if (SqlLogicalOperator.And == ((SqlCondition)oc).GetLogicOp())
                {
                    object ocLeft = ((SqlCondition)oc).GetLeft();
                    // An operand that is not a condition node is skipped, so it never makes the
                    // chain unsupported.
                    if (ocLeft is SqlConditionNode)
                    {
                        if (!IsSupportedCondition((SqlConditionNode)ocLeft))
                        {
                            return false;
                        }
                    }
                    object ocRight = ((SqlCondition)oc).GetRight();
                    if (ocRight is SqlConditionNode)
                    {
                        if (!IsSupportedCondition((SqlConditionNode)ocRight)) 
                        {
                            return false;
                        }
                    }
                    return true;
                }
                // A non-AND operator such as OR cannot be split, so the whole node is unsupported.
                return false;
            }
            if (node is SqlCriteria)
            {
                object criteria = ((SqlCriteria)node);
                if (ComparisonType.EQUAL == ((SqlCriteria)criteria).GetOperator())
                {
                        return true;
                }
                if (ComparisonType.LIKE == ((SqlCriteria)criteria).GetOperator())
                {
                        return true;
                }
                return false;
            }
            return true;
        }

        // unsupported element
        private void AddUnsupported(object elem, OperationRank rank)
        {
            // A list is created for the rank before the null check, so a rank recorded with no
            // element still appears as a key with an empty list. The Where and Having ranks rely
            // on this, because they record only that the clause is unsupported, not which part of
            // it.
            if (!(OperationsByRank.ContainsKey(rank)))
            {
                object r = new JavaArrayList<object>();
                OperationsByRank.Put(rank, (JavaArrayList<object>)r);
            }
            object r1;
            r1 = OperationsByRank.Get(rank);
            if (elem == null)
            {
                return;
            }
            (r1 as JavaArrayList<object>).Add(elem);
        }
    }
}
