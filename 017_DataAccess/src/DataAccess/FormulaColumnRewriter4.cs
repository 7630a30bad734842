/*
 * Rewrites formula columns in a SQL statement tree as the SqlModifier visitor reaches them. Column
 * visits handle two special cases first: a named formula with a bare OVER clause loses that
 * clause, and its ordering moves into the SELECT's ORDER BY; certain formulas get urlPath as an
 * extra argument. Other columns pass through a fixed mapper chain before the base visitor
 * continues. Expression visits rewrite formula arguments first, then let the first accepting
 * function mapper replace the formula.
 */
using System;

using EvdeFen.Sql;

using MelmeTro.core;
using MelmeTro.core.j2cs;

namespace DataAccess
{
    sealed class FormulaColumnRewriter4 : SqlModifier
    {

        /// <summary>
        /// Appended as a trailing string argument to the formulas matched in Visit(SqlColumn).
        /// </summary>
        private readonly String urlPath;

        /// <summary>
        /// Applied in insertion order, and each accepting mapper sees the previous one's output, so
        /// reordering the Add calls below can change results.
        /// </summary>
        private readonly JavaArrayList<IColumnExpressionMapper> substitutes = new JavaArrayList<IColumnExpressionMapper>();
        /// <summary>
        /// Only Visit(SqlExpression) searches this list, and the first accepting mapper wins.
        /// </summary>
        private readonly JavaArrayList<IColumnExpressionMapper> functionSubstitutes = new JavaArrayList<IColumnExpressionMapper>();

        static FormulaColumnRewriter4()
        {
            // The static constructor runs once before the type is first used, so registration
            // precedes any Visit call.
            QueryNormalizer2.RegisterResourceResolver();
        }

        public FormulaColumnRewriter4(String urlPath)
        {
            this.urlPath = urlPath;

            this.substitutes.Add(new FormulaWrapRule());
            this.substitutes.Add(new ColumnAliasRewriter2());
            this.substitutes.Add(new JoinFormulaRewriter());
            this.substitutes.Add(new AliasFormulaRewriter());
            this.substitutes.Add(new StringFormulaRewriter());
            this.substitutes.Add(new CollectionFormulaRewriter());
            this.substitutes.Add(new NullCriteriaFormulaRewriter());
            this.substitutes.Add(new IntervalFormulaRewriter());
            this.substitutes.Add(new AliasFormulaRewriter2());
            this.substitutes.Add(new FormulaAliasRewriter2());
            this.substitutes.Add(new EmptyFormulaRewriter());
            this.substitutes.Add(new NotNullFormulaRewriter());
            this.substitutes.Add(new EqualityFormulaRewriter());
            this.substitutes.Add(new FormulaColumnRewriter5());
            this.substitutes.Add(new FormulaColumnTranslator());
            this.substitutes.Add(new FormulaColumnRewriter2());
            this.substitutes.Add(new FormulaColumnRewriter3());
        }

        protected override SqlColumn Visit(SqlColumn column)
        {
            if (column is SqlFormulaColumn && this._clause == CLAUSE_TYPE.COLUMNS
                && Utilities.EqualIgnoreCase(ResponseParser.DecodeStringAlternate(7, 333554111, 'D'), column.GetColumnName()))
            {
                SqlFormulaColumn formulaPartition = (SqlFormulaColumn)column;
                if (formulaPartition.GetOverClause() != null)
                {
                    SqlOverClause partitionClause = formulaPartition.GetOverClause();
                    // Only an OVER clause with a null or empty partition list and no frame clause
                    // is rewritten; any other shape falls through to the general handling below.
                    bool partitioned = partitionClause.GetPartitionClause() != null && partitionClause.GetPartitionClause().Size() != 0;
                    if (!partitioned && partitionClause.GetFrameClause() == null)
                    {
                        // The window's order specs go after existing ORDER BY entries; for
                        // non-SELECT statements that ordering is lost, since the replacement has
                        // no OVER clause.
                        if (partitionClause.GetOrderClause() != null && this._statement is SqlSelectStatement)
                        {
                            SqlSelectStatement stmt = (SqlSelectStatement)this._statement;
                            SqlCollection<SqlOrderSpec> orderClause = stmt.GetOrderBy();
                            orderClause.AddAll(partitionClause.GetOrderClause());
                            stmt.SetOrderBy(orderClause);
                        }

                        // The replacement has no parameters; an existing alias is kept, otherwise
                        // a fixed alias is supplied.
                        if (formulaPartition.HasAlias())
                            return new SqlFormulaColumn(ConnectionOption.DecodeString(13, 1116033323, 4), formulaPartition.GetAlias(), new SqlCollection<SqlExpression>(), (SqlOverClause)null);

                        return new SqlFormulaColumn(ConnectionOption.DecodeString(11, 1116033321, 6), ResponseParser.DecodeStringAlternate(3, 333554107, 'Á'), new SqlCollection<SqlExpression>(), (SqlOverClause)null);
                    }
                }
            }

            if (column is SqlFormulaColumn && (this._clause == CLAUSE_TYPE.CRITERIA || this._clause == CLAUSE_TYPE.COLUMNS))
            {
                SqlFormulaColumn formula = (SqlFormulaColumn)column;
                if (Utilities.EqualIgnoreCase(MIMEPart.DecodeString(null, 1, '%', 278982509), formula.GetColumnName())
                    || Utilities.EqualIgnoreCase(ResponseParser.DecodeStringAlternate(8, 333530289, 'o'), formula.GetColumnName())
                    || Utilities.EqualIgnoreCase(StringResolver.DecodeString(8L, null, 994097138, 2), formula.GetColumnName()))
                {
                    // The early return skips the mapper chain and base.Visit entirely.
                    formula = (SqlFormulaColumn)formula.Clone();
                    formula.GetParameters().Add(new SqlValueExpression(SqlValueType.STRING, this.urlPath));
                    return formula;
                }
            }

            foreach (IColumnExpressionMapper substitute in this.substitutes)
            {
                if (substitute.IsMappable(column))
                {
                    // The cast assumes every mapper here returns a column; any other expression
                    // would throw InvalidCastException.
                    column = (SqlColumn)substitute.MapColumn(column);
                }
            }

            return base.Visit(column);
        }

        protected override SqlExpression Visit(SqlExpression expression)
        {
            if (expression is SqlFormulaColumn)
            {
                SqlFormulaColumn formula = (SqlFormulaColumn)expression;

                // Each argument is rewritten and stored back at its index, modifying this formula
                // before the function mappers inspect it.
                for (int attempt = 0; attempt < formula.GetParameters().Size(); ++attempt)
                {
                    SqlExpression parameter = Visit(formula.GetParameters().Get(attempt));
                    formula.GetParameters().Set(attempt, parameter);
                }

                foreach (IColumnExpressionMapper substitute in this.functionSubstitutes)
                {
                    if (substitute.IsMappable(formula))
                    {
                        // The matched mapper's result is returned without base.Visit.
                        return substitute.MapColumn(formula);
                    }
                }
            }

            return base.Visit(expression);
        }

    }
}
