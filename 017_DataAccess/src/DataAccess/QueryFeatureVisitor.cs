/*
 * Collects three yes/no features of a SQL query while walking it as an ISqlQueryVisitor: whether
 * any visited query statement is DISTINCT, and whether any visited condition is an EXISTS or an
 * IN-subquery test. Flags only go from false to true, so one instance accumulates over every node
 * it sees and is read afterwards through HasExistsCondition, GetStateFlag and IsDistinct2. Table
 * visits descend into nested queries, nested joins and join chains, so features inside subqueries
 * count too.
 */
using System;
using EvdeFen.Sql;
using MelmeTro;

namespace DataAccess
{
    internal sealed class QueryFeatureVisitor : ISqlQueryVisitor
    {
        private bool m_hasExists;
        private bool m_isDistinct;
        private bool m_hasInSelect;

        public QueryFeatureVisitor()
        {
            m_hasExists = false;
            m_hasInSelect = false;
            m_isDistinct = false;
        }

        public void Visit(SqlTable table)
        {
            // A null table ends the walk here, which also stops a join chain whose next table is
            // null.
            if (table == null)
            {
                return;
            }

            if (table.IsNestedQueryTable())
            {
                try
                {
                    // The nested query accepts this same visitor, so flags found inside it merge
                    // into the outer results; any failure there is wrapped in MIRORELException.
                    table.GetQuery().Accept(this);
                }
                catch (Exception ex)
                {
                    throw new MIRORELException(null, null, ex);
                }
            }

            if (table.IsNestedJoinTable())
            {
                Visit(table.GetNestedJoin());
            }

            // Walks the join chain one table at a time; each joined table is visited fully,
            // including its own nested queries and the rest of the chain.
            if (table.HasJoin())
            {
                SqlJoin join = table.GetJoin();
                Visit(join.GetTable());
            }
        }

        public void Visit(SqlStatement stmt)
        {
            if (stmt is SqlQueryStatement)
            {
                // Any query statement visited that is DISTINCT sets the DISTINCT flag.
                if (((SqlQueryStatement)stmt).IsDistinct())
                {
                    m_isDistinct = true;
                }
            }
        }

        public void Visit(SqlColumn column)
        {
        }

        public void Visit(SqlConditionNode condition)
        {
            if (condition is SqlConditionExists)
            {
                m_hasExists = true;
            }

            if (condition is SqlConditionInSelect)
            {
                m_hasInSelect = true;
            }
        }

        public bool HasExistsCondition()
        {
            return m_hasExists;
        }

        /// <summary>
        /// Reports whether an IN-subquery condition has been visited.
        /// </summary>
        public bool GetStateFlag()
        {
            return m_hasInSelect;
        }

        public bool IsDistinct2()
        {
            return m_isDistinct;
        }

        internal sealed class VisitorTableInfo
        {
            internal int depth;
            internal string alias;
            internal string schemaName;
            internal string tableName;
        }
    }
}
