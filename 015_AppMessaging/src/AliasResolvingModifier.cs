/*
 * Rewrites column references in a parsed SELECT so that a source which does not resolve aliases
 * itself receives real column names. The constructor takes one snapshot of the statement's select
 * list and splits it into alias targets and formula columns. The Visit overrides then act on the
 * clause that the SqlModifier walk reports through _clause. A node that is not changed is returned
 * as the same instance, and the collection and order-spec visitors rely on that identity to detect
 * a change.
 */
using EvdeFen.Sql;

namespace App.Messaging {
    internal class AliasResolvingModifier : SqlModifier
    {
        private DbOption Option { get; }

        /// <summary>
        /// Plain and constant columns of the original select list, used as the targets passed to
        /// ColumnRewriter.ResolveAlias.
        /// </summary>
        private SqlCollection<SqlColumn> Columns { get; set; }

        /// <summary>
        /// Formula columns of the original select list, searched by alias in ORDER BY, GROUP BY and
        /// HAVING.
        /// </summary>
        private SqlCollection<SqlFormulaColumn> FormulaColumns { get; set; }

        private SqlParser Parser { get; }

        public AliasResolvingModifier(SqlParser parser, DbOption option)
        {
            this.Option = option;
            this.Parser = parser;
            // Must run after Parser is set, because Initialize reads the statement through it;
            // both lists reflect the select list as it was at construction.
            this.Initialize();
        }

        private void Initialize()
        {
            this.Columns = new SqlCollection<SqlColumn>();
            this.FormulaColumns = new SqlCollection<SqlFormulaColumn>();
            // A column of any other kind, such as an operation or sub-query column, goes into
            // neither list, so it can neither be an alias target nor replace a name.
            foreach (SqlColumn sqlColumn in this.Parser.GetStatement().GetColumns())
            {
                var generalColumn = sqlColumn as SqlGeneralColumn;
                if (generalColumn != null)
                {
                    Columns.Add(sqlColumn);
                }
                else if (sqlColumn is SqlFormulaColumn)
                {
                    FormulaColumns.Add((SqlFormulaColumn)sqlColumn);
                }
                else if (sqlColumn is SqlConstantColumn)
                {
                    Columns.Add(sqlColumn);
                }
            }
        }

        private bool ShouldResolveAliases()
        {
            // True when the source does not resolve aliases itself; when false, only the
            // formula-alias substitution below still changes columns.
            return !this.Option.GetSourceResolvesAliases();
        }

        protected override SqlColumn Visit(SqlColumn column)
        {
            // In the select list a constant column keeps its alias after resolution; only a plain
            // column has its alias removed.
            if (_clause == SqlModifier.CLAUSE_TYPE.COLUMNS)
            {
                if (ShouldResolveAliases())
                {
                    column = ColumnRewriter.ResolveAlias(column, Columns);
                    // The source answers a plain column under its own name, which is how its
                    // results are matched to the select list (PagedResultWrapper); the alias
                    // stays on the statement the caller reads.
                    if (column is SqlGeneralColumn)
                    {
                        column = StripAlias(column);
                    }
                }
            }
            else if (_clause == SqlModifier.CLAUSE_TYPE.ORDERBY || _clause == SqlModifier.CLAUSE_TYPE.GROUPBY || _clause == SqlModifier.CLAUSE_TYPE.HAVING)
            {
                // A formula alias takes precedence over ordinary alias resolution. A name matching
                // a formula alias is replaced by the whole formula and never reaches
                // ColumnRewriter.ResolveAlias.
                bool found = false;
                SqlFormulaColumn sqlFormulaColumn = null;
                var generalColumn = column as SqlGeneralColumn;

                if (generalColumn != null)
                {
                    foreach (SqlFormulaColumn formulaColumn in FormulaColumns)
                    {
                        // The match ignores case and the first formula in select-list order wins;
                        // for example ORDER BY total, with SUM(x) AS Total in the select list,
                        // becomes ORDER BY SUM(x).
                        if (formulaColumn.HasAlias() && StringUtil.EqualsIgnoreCase(formulaColumn.GetAlias(), column.GetColumnName()))
                        {
                            found = true;
                            sqlFormulaColumn = formulaColumn;
                            break;
                        }
                    }
                }
                if (found)
                {
                    column = sqlFormulaColumn;
                }
                else if (ShouldResolveAliases())
                {
                    column = ColumnRewriter.ResolveAlias(column, Columns);
                    // In these clauses any aliased plain or constant column loses its alias; other
                    // column kinds pass through StripAlias unchanged.
                    if (column.HasAlias())
                    {
                        column = StripAlias(column);
                    }
                }
            }
            return column;
        }

        protected override SqlOrderSpec Visit(SqlOrderSpec orderSpec)
        {
            // Only column expressions in ORDER BY are visited; other expressions and other clauses
            // leave the spec untouched.
            if (_clause == SqlModifier.CLAUSE_TYPE.ORDERBY && orderSpec.GetExpr() is SqlColumn)
            {
                SqlColumn sqlColumn = (SqlColumn)orderSpec.GetExpr();
                SqlColumn visitedColumn = Visit((SqlColumn)orderSpec.GetExpr());
                // Compared by reference: a new spec is built only when the column visitor returned
                // a different instance, and it carries over the direction and nulls settings.
                if (sqlColumn != visitedColumn)
                {
                    orderSpec = new SqlOrderSpec(visitedColumn, orderSpec.GetOrder(), orderSpec.IsNullsFirst(), orderSpec.HasNulls());
                }
            }
            return orderSpec;
        }

        protected override SqlCollection<T> Visit<T>(SqlCollection<T> items)
        {
            // Items are copied into a new collection, but the original collection is returned when
            // no item changed, so an untouched clause keeps its identity.
            SqlCollection<T> sqlCollection = new SqlCollection<T>();
            bool changed = false;
            foreach (T item in items)
            {
                if ((object)item is SqlColumn)
                {
                    SqlColumn sqlColumn = Visit((SqlColumn)(object)item);
                    if ((object)sqlColumn != (object)item)
                    {
                        changed = true;
                    }
                    sqlCollection.Add((T)(object)sqlColumn);
                }
                else if ((object)item is SqlOrderSpec)
                {
                    SqlOrderSpec sqlOrderSpec = Visit((SqlOrderSpec)(object)item);
                    if ((object)sqlOrderSpec != (object)item)
                    {
                        // A null spec from the visitor drops the entry but still marks the
                        // collection as changed.
                        if (sqlOrderSpec != null)
                        {
                            sqlCollection.Add((T)(object)sqlOrderSpec);
                        }
                        changed = true;
                    }
                    else
                    {
                        sqlCollection.Add(item);
                    }
                }
                else
                {
                    sqlCollection.Add(item);
                }
            }
            if (changed)
            {
                return sqlCollection;
            }
            return items;
        }

        /// <summary>
        /// Builds a copy without the alias: a plain column keeps its table, name and value
        /// expression, and a constant keeps its expression; any other column, or one without an
        /// alias, is returned as it is.
        /// </summary>
        private static SqlColumn StripAlias(SqlColumn column)
        {
            SqlColumn result = column;
            if (column.HasAlias())
            {
                var generalColumn = column as SqlGeneralColumn;
                if (generalColumn != null)
                {
                    result = new SqlGeneralColumn(generalColumn.GetTable(), generalColumn.GetColumnName(), generalColumn.GetValueExpr());
                }
                else if (column is SqlConstantColumn)
                {
                    result = new SqlConstantColumn((SqlValueExpression)((SqlConstantColumn)column).GetExpr());
                }
            }
            return result;
        }
    }
}
