/*
 * Rewrites the select list so that formulas the source cannot evaluate are replaced by the columns
 * their arguments need, leaving the formula to FormulaEvaluator. Only the COLUMNS clause is
 * changed. IsSupported walks an expression tree and asks the IFunctionResolver whether each
 * formula runs server-side for this statement's table. CollectColumns walks the arguments of an
 * unsupported formula and gathers what the source must return, resolving aliases against the plain
 * and constant columns taken at construction. Argument formulas and sub-queries are emitted under
 * generated names so that the evaluation step can find them.
 */
using EvdeFen.Sql;

namespace App.Messaging {
    internal sealed class FormulaPushdownModifier : SqlModifier
    {
        private readonly IFunctionResolver resolver;

        /// <summary>
        /// Read once from the statement at construction and passed to IsServerSideFunction for
        /// every formula.
        /// </summary>
        private readonly string tableName;

        private readonly SqlParser parser;

        internal SqlCollection<SqlColumn> Columns { get; set; }

        public FormulaPushdownModifier(IFunctionResolver resolver, SqlParser parser)
        {
            this.resolver = resolver;
            this.parser = parser;
            // The parser must already hold a statement; the table name is read before
            // InitializeColumns runs.
            this.tableName = this.parser.GetStatement().GetTableName();
            this.InitializeColumns();
        }

        /// <summary>
        /// Alias targets for ColumnRewriter.ResolveAlias. Only plain and constant columns from the original
        /// select list are kept.
        /// </summary>
        private void InitializeColumns()
        {
            this.Columns = new SqlCollection<SqlColumn>();
            foreach (SqlColumn column in this.parser.GetStatement().GetColumns())
            {
                if (column is SqlGeneralColumn)
                {
                    this.Columns.Add(column);
                }
                else if (column is SqlConstantColumn)
                {
                    this.Columns.Add(column);
                }
            }
        }

        private bool IsSupported(SqlExpression expression, IFunctionResolver functionResolver)
        {
            // Leaf expressions are supported outright; a composite expression is supported only if
            // every part is, so one unsupported formula anywhere in the tree makes the whole
            // expression unsupported.
            if (expression is SqlGeneralColumn || expression is SqlConstantColumn || expression is SqlValueExpression)
            {
                return true;
            }
            if (expression is SqlOperationColumn)
            {
                SqlOperationExpression expr = (SqlOperationExpression)((SqlOperationColumn)expression).GetExpr();
                return this.IsSupported(expr.GetLeft(), functionResolver) && this.IsSupported(expr.GetRight(), functionResolver);
            }
            if (expression is SqlCondition)
            {
                SqlCondition sqlCondition = (SqlCondition)expression;
                return this.IsSupported(sqlCondition.GetLeft(), functionResolver) && this.IsSupported(sqlCondition.GetRight(), functionResolver);
            }
            if (expression is SqlConditionNot)
            {
                SqlConditionNot sqlConditionNot = (SqlConditionNot)expression;
                return this.IsSupported(sqlConditionNot.GetCondition(), functionResolver);
            }
            if (expression is SqlCriteria)
            {
                return this.IsSupported(((SqlCriteria)expression).GetLeft(), functionResolver) && this.IsSupported(((SqlCriteria)expression).GetRight(), functionResolver);
            }
            // Any other expression kind that is not a formula counts as supported.
            if (!(expression is SqlFormulaColumn))
            {
                return true;
            }
            SqlFormulaColumn formula = (SqlFormulaColumn)expression;
            // Only formulas reach this point, and this method does not walk their arguments; the
            // resolver receives the whole formula together with the table name.
            return functionResolver.IsServerSideFunction(this.tableName, formula);
        }

        protected override SqlCollection<T> Visit<T>(SqlCollection<T> items)
        {
            if (this._clause != SqlModifier.CLAUSE_TYPE.COLUMNS)
            {
                return items;
            }
            SqlCollection<T> result = new SqlCollection<T>();
            bool changed = false;
            foreach (T item in items)
            {
                if (!((object)item is SqlFormulaColumn))
                {
                    result.Add(item);
                }
                else
                {
                    SqlFormulaColumn formula = (SqlFormulaColumn)(object)item;
                    // A known aggregation, checked by function name, stays in the select list
                    // whatever the resolver says.
                    if (SqlUtilities.IsKnownAggragation(formula.GetColumnName()))
                    {
                        result.Add(item);
                    }
                    else if (this.IsSupported(formula, this.resolver))
                    {
                        result.Add(item);
                    }
                    else
                    {
                        // The unsupported formula is expanded in place, keeping the order of the
                        // other items; its argument columns are added even if the same columns are
                        // already in the list.
                        foreach (SqlColumn column in this.CollectColumns(formula, this.Columns, this.resolver))
                        {
                            result.Add((T)(object)column);
                        }
                        // The list is marked as changed even when the formula yielded no columns,
                        // so a formula whose arguments produce nothing simply disappears from the
                        // list.
                        changed = true;
                    }
                }
            }
            if (changed)
            {
                return result;
            }
            // Returning the original collection when nothing was expanded keeps the clause's
            // identity unchanged.
            return items;
        }

        private SqlCollection<SqlColumn> CollectColumns(SqlExpression expression, SqlCollection<SqlColumn> columns, IFunctionResolver functionResolver)
        {
            SqlCollection<SqlColumn> sqlCollection = new SqlCollection<SqlColumn>();
            // A supported column, including a supported nested formula, is returned whole without
            // alias resolution.
            if (expression is SqlColumn && this.IsSupported(expression, functionResolver))
            {
                SqlColumn column = (SqlColumn)expression;
                // A formula argument is fetched under its built name, which FormulaEvaluator reads
                // it by: MAX(a) and MAX(b) would both be MAX.
                if (column is SqlFormulaColumn)
                {
                    // The formula is cloned so that the alias is set on the copy and the formula
                    // inside the original statement keeps its own alias.
                    column = (SqlColumn)column.Clone();
                    column.SetAlias(ProviderHelper.BuildFormulaColumnName((SqlFormulaColumn)column));
                }
                sqlCollection.Add(column);
                return sqlCollection;
            }
            if (expression is SqlFormulaColumn)
            {
                // An unsupported formula contributes the columns of each argument, in argument
                // order, collected recursively.
                foreach (SqlExpression parameter in ((SqlFormulaColumn)expression).GetParameters())
                {
                    foreach (SqlColumn item in this.CollectColumns(parameter, columns, functionResolver))
                    {
                        sqlCollection.Add(item);
                    }
                }
                return sqlCollection;
            }
            if (expression is SqlOperationColumn)
            {
                // An operation column is unwrapped to its expression so that the branch below
                // handles both forms.
                expression = ((SqlOperationColumn)expression).GetExpr();
            }
            if (expression is SqlOperationExpression)
            {
                SqlOperationExpression sqlOperationExpression = (SqlOperationExpression)expression;
                // Left-hand results are added as returned. Right-hand results, and the columns
                // collected under criteria and conditions, are first passed through
                // ColumnRewriter.ResolveAlias against the select list.
                foreach (SqlColumn item in this.CollectColumns(sqlOperationExpression.GetLeft(), columns, functionResolver))
                {
                    sqlCollection.Add(item);
                }
                SqlExpression right = sqlOperationExpression.GetRight();
                foreach (SqlColumn item in this.CollectColumns(right, columns, functionResolver))
                {
                    sqlCollection.Add(ColumnRewriter.ResolveAlias(item, columns));
                }
                return sqlCollection;
            }
            if (expression is SqlGeneralColumn)
            {
                sqlCollection.Add(ColumnRewriter.ResolveAlias((SqlColumn)expression, columns));
                return sqlCollection;
            }
            if (expression is SqlCriteria)
            {
                foreach (SqlColumn item in this.CollectColumns(((SqlCriteria)expression).GetLeft(), columns, functionResolver))
                {
                    sqlCollection.Add(ColumnRewriter.ResolveAlias(item, columns));
                }
                foreach (SqlColumn item in this.CollectColumns(((SqlCriteria)expression).GetRight(), columns, functionResolver))
                {
                    sqlCollection.Add(ColumnRewriter.ResolveAlias(item, columns));
                }
                return sqlCollection;
            }
            if (expression is SqlCondition)
            {
                foreach (SqlColumn item in this.CollectColumns(((SqlCondition)expression).GetLeft(), columns, functionResolver))
                {
                    sqlCollection.Add(ColumnRewriter.ResolveAlias(item, columns));
                }
                foreach (SqlColumn item in this.CollectColumns(((SqlCondition)expression).GetRight(), columns, functionResolver))
                {
                    sqlCollection.Add(ColumnRewriter.ResolveAlias(item, columns));
                }
                return sqlCollection;
            }
            if (expression is SqlConditionNot)
            {
                foreach (SqlColumn item in this.CollectColumns(((SqlConditionNot)expression).GetCondition(), columns, functionResolver))
                {
                    sqlCollection.Add(ColumnRewriter.ResolveAlias(item, columns));
                }
                return sqlCollection;
            }
            // A sub-query argument is computed by the next layer, as a sub-query column is, under
            // the name FormulaEvaluator reads it by.
            if (expression is SqlSubQueryExpression)
            {
                sqlCollection.Add(new SqlSubQueryColumn(GetSubQueryName((SqlSubQueryExpression)expression), (SqlSubQueryExpression)expression));
            }
            // An expression that matches no branch contributes nothing.
            return sqlCollection;
        }

        internal static string GetSubQueryName(SqlSubQueryExpression subQuery)
        {
            // The name depends only on the sub-query's text, so the same text always maps to the
            // same column name; the method is internal so that other code can compute the same
            // name.
            return "rsbexpr" + ProviderHelper.SumCharCodes(subQuery.ToString());
        }
    }
}
