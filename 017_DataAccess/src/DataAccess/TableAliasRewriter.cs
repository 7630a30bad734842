using MelmeTro;

using MelmeTro.core;
using MelmeTro.core.j2cs;
using EvdeFen.Sql;


namespace DataAccess
{
    /// <summary>
    /// Rewrites columns that have no table so that they refer to a base table.
    /// </summary> 
    internal sealed partial class TableAliasRewriter : ConditionComparerBase
    {
        public override bool IsReplaced(EvdeFen.Sql.SqlExpression expression, EvdeFen.Sql.SqlExpression parent) { return IsTableless(expression, parent); }
        public override EvdeFen.Sql.SqlExpression GetReplacement(EvdeFen.Sql.SqlExpression expression, EvdeFen.Sql.SqlExpression parent) { return RewriteColumn(expression, parent); }

        private MelmeTro.Formatters.json_avg.ConstraintTarget target = new MelmeTro.Formatters.json_avg.ConstraintTarget();

        /// <summary>
        /// Sets the base table used for columns without a table.
        /// </summary>
        /// <param name="table">The base SqlTable that columns without a table will refer to.</param>
        /// <returns>This rewriter.</returns>
        public ConditionComparerBase WithTable(SqlTable table)
        {
            // Must be called before RewriteColumn, which reads this table for every rewritten
            // column.
            target.Table = table;

            return this;
        }

        /// <summary>
        /// Checks whether an expression is a column without a table.
        /// </summary>
        /// <param name="a">The expression to check.</param>
        /// <param name="b">Not used.</param>
        /// <returns>True if the expression is a column without a table.</returns>
        public bool IsTableless(SqlExpression a, SqlExpression b)
        {
            // Only general columns whose table is null qualify; any other expression type returns
            // false.
            return (a is SqlGeneralColumn) && ((SqlGeneralColumn)a).GetTable() == null;
        }

        /// <summary>
        /// Builds a column that refers to the base table, keeping the alias of the original column.
        /// </summary>
        /// <param name="a">The column to rewrite.</param>
        /// <param name="b">Not used.</param>
        /// <returns>The rewritten column.</returns>
        public SqlExpression RewriteColumn(SqlExpression a, SqlExpression b)
        {
            // Assumes the caller has already checked the expression with IsTableless; any other
            // expression leaves column null.
            SqlGeneralColumn column = (a as SqlGeneralColumn);

            // Keep the original alias as the new column's name, so references by that alias still
            // resolve after the table is bound.
            if (column.HasAlias())
                return new QueryColumnBuilder().WithExpression(column).WithTable(target.Table).WithName(column.GetAlias()).Build() as SqlExpression;
            else
                return new QueryColumnBuilder().WithExpression(column).WithTable(target.Table).Build() as SqlExpression;
        }
    }

    /// <summary>
    /// Provides methods to modify all <see cref="SqlOrderSpec"/> instances if applicable in an expression.
    /// </summary>
    internal sealed class OrderSpecRewriter : SqlModifier
    {
        private static AliasComparer<SqlColumn> comparer = new AliasComparer<SqlColumn>();

        /// <summary>
        /// Modifies a single order by clause if applicable.
        /// </summary>
        /// <param name="order">The order by clause to check.</param>
        /// <returns>The order by clause to keep, or null.</returns>
        protected override SqlOrderSpec Visit(SqlOrderSpec order)
        {
            if ((order.GetExpr() as SqlExpression) is SqlGeneralColumn)
            {
                string aliasName = (order.GetExpr() as SqlGeneralColumn).GetAlias();
                // The comparer is static and shared, so setting the alias here changes it for
                // every rewriter instance; the search must run right after this call.
                comparer.SetAlias(aliasName as string);

                SqlCollection<SqlColumn> fetchedColumns = new SqlCollection<SqlColumn>();
                SqlUtilities.FetchElement(_statement.GetColumns(), fetchedColumns, comparer);

                // Keep the item only when exactly one select column matches the alias and that
                // column can be evaluated; no match, or several matches, drops the item. A
                // wildcard column counts as a match, so a select list with a wildcard and a named
                // column gives two matches and drops the item.
                if (fetchedColumns.Size() == 1 && fetchedColumns.Get(0).IsEvaluatable())
                {
                    return order;
                }
            }
            else if ( !(order.GetExpr() as SqlExpression).IsEvaluatable()
                || (order.GetExpr() as SqlExpression).Evaluate().GetValueType() != SqlValueType.STRING )
            {
                return order;
            }

            // Returning null removes this item from the order by clause.
            return null;
        }

        /// <summary>
        /// Comparator class used in searching comparisons of <see cref="SqlColumn"/> elements.
        /// </summary>
        /// <typeparam name="T">The column type.</typeparam>
        private sealed class AliasComparer<T> : ISqlElementComparable<T> where T : SqlColumn
        {
            private string alias;

            /// <summary>
            /// Sets the string to compare.
            /// </summary>
            /// <param name="a">The string to compare against.</param>
            public void SetAlias(string a)
            {
                alias = a;
            }

            /// <summary>
            /// Used by a <see cref="SqlIterator{IT}"/> to search for a certain element in a collection.
            /// </summary>
            /// <param name="a">An element to search.</param>
            /// <returns>-1 if the element does not match, or 0 if it matches.</returns>
            public int CompareTo(T a)
            {
                // A null element never matches.
                if (null == a)
                    return -1;

                else if (MelmeTro.core.Utilities.EqualIgnoreCase(alias, a.GetAlias()))
                    return 0;

                else if (a is SqlWildcardColumn)
                    return 0;

                return -1;
            }
        }
    }

}
