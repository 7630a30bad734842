/*
 * Moves a HAVING condition into the WHERE criteria of each SELECT that has no GROUP BY, walking
 * both sides of UNION statements recursively. Transform runs the rewrite, logs and swallows any
 * exception at TRACE level, then hands the parser to the next transformer in the chain, if one was
 * given. During expression rewriting, the nested matcher swaps HAVING references to a select-list
 * alias for the aliased select column.
 */
using System;

using EvdeFen.Sql;
using MelmeTro.core;

namespace DataAccess
{
	internal sealed class HavingClauseRewriter : QueryTransformerBase
	{
		public HavingClauseRewriter(QueryTransformerBase next) : base(next)
        {
            
        }

        public override SqlParser Transform(SqlParser parser)
        {
            // The parent is read before the rewrite, so the chain continues even when the rewrite
            // throws; a failed rewrite leaves the statement partly or wholly unchanged instead of
            // aborting the chain.
            QueryTransformerBase parent = this.parentTransformer;

            try
            {
                this.RewriteHaving(parser.GetSelect());
            }
            catch (Exception ex)
            {
                if(daemonLogger != null) this.daemonLogger.Log(LogLevel.TRACE, targetName, Utilities.GetExceptionMessage(ex));
            }

            if(parent != null) return parent.Transform(parser);
            
            return parser;
        }

        private void RewriteHaving(SqlStatement statement)
        {
            // Recursing into both operands covers nested unions of any depth.
            if(statement is SqlSelectUnionStatement)
            {
                SqlSelectUnionStatement union = (SqlSelectUnionStatement) statement;
                this.RewriteHaving(union.GetLeft());
                this.RewriteHaving(union.GetRight());
            }            

            if(statement is SqlSelectStatement)
            {
                SqlSelectStatement select = (SqlSelectStatement)statement;
                // The rewrite applies only when GROUP BY is empty, because with grouping HAVING
                // filters groups and cannot become a row filter.
                if(select.GetHavingClause() != null && select.GetGroupBy().Size() == 0)
                {
                    // For example, SELECT a AS n FROM t WHERE b = 1 HAVING n > 5 becomes criteria
                    // that combine b = 1 with a > 5, since n resolves to the select column a.
                    select.SetCriteria((SqlConditionNode)QueryRewriter.CombineConditions(
                        select.GetCriteria(),
                        QueryRewriter.RewriteExpression(select.GetHavingClause(), null, new HavingClauseRewriter.ColumnAliasMatcher(select.GetColumns()))));
                    // Clearing HAVING stops the moved condition from being applied a second time.
                    select.SetHavingClause(null);
                }
            }
        }

        private sealed class ColumnAliasMatcher : ConditionComparerBase
        {
            public override bool IsReplaced(EvdeFen.Sql.SqlExpression expression, EvdeFen.Sql.SqlExpression parent) { return MatchesAlias(expression, parent); }
            public override EvdeFen.Sql.SqlExpression GetReplacement(EvdeFen.Sql.SqlExpression expression, EvdeFen.Sql.SqlExpression parent) { return ResolveColumn(expression, parent); }

            private SqlCollection<SqlColumn> columns;
            public ColumnAliasMatcher(SqlCollection<SqlColumn> columns) { this.columns = columns; }
            /// <summary>
            /// A column reference matches when its name equals a select-column alias, ignoring
            /// case; any other kind of expression never matches.
            /// </summary>
            public bool MatchesAlias(SqlExpression expression, SqlExpression other)
            {
                ISqlElement element;
                int index;
                bool found = false;

                if(expression is SqlGeneralColumn)
                {
                    element = (SqlColumn) expression;

                    for(index = 0 ; index < columns.Size() ; index++)
                    {
                        if(Utilities.EqualIgnoreCase(((SqlColumn)element).GetColumnName(), columns.Get(index).GetAlias()))
                        {
                            found = true;
                            break;
                        }
                    }
                }

                return found;
            }

            public SqlExpression ResolveColumn(SqlExpression column, SqlExpression other)
            {
                SqlExpression match = null;
                int index;
                ISqlElement element = (SqlColumn) column;

                for (index = 0; index < columns.Size(); index++)
                {
                    if(Utilities.EqualIgnoreCase(((SqlColumn)element).GetColumnName(), columns.Get(index).GetAlias()))
                    {
                        match = columns.Get(index);
                        break;
                    }
                }

                // The first alias match wins, and with no match the expression is returned
                // unchanged. An aliased match is wrapped in a newly built column with a null name
                // around it; an unaliased match is used as is.
                return match == null ? column : ((SqlColumn)match).HasAlias() ? new QueryColumnBuilder().WithName(null).WithExpression((SqlColumn)match).Build() : match;
            }
        }
	}
}
