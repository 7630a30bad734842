/*
 * Decides which column references in a query get qualified with a table from the current scope,
 * and builds the qualified replacement. As a ConditionComparerBase, IsReplaced says whether an
 * expression should be swapped and GetReplacement returns the swap. The swap relies on IsReplaced
 * having returned true, because Qualify casts to a general column and dereferences its table
 * without checks. The scope holds the tables and select columns passed to the constructor.
 * WithClauseType sets which clause is being processed, which changes how ORDER BY, GROUP BY and
 * HAVING references are treated.
 */
using Microsoft.VisualBasic;
using EvdeFen.Sql;

namespace DataAccess
{
	internal sealed class ColumnQualifier : ConditionComparerBase
	{
		public override bool IsReplaced(EvdeFen.Sql.SqlExpression expression, EvdeFen.Sql.SqlExpression parent) { return MatchesClause(expression, parent); }
		public override EvdeFen.Sql.SqlExpression GetReplacement(EvdeFen.Sql.SqlExpression expression, EvdeFen.Sql.SqlExpression parent) { return Qualify(expression, parent); }

		/// <summary>
		/// Defaults to NONE, under which every table-qualified general column is replaced.
		/// </summary>
		private EvdeFen.Sql.SqlModifier.CLAUSE_TYPE clauseType = EvdeFen.Sql.SqlModifier.CLAUSE_TYPE.NONE;
		private JoinTableVisitor.JoinScope scope = new JoinTableVisitor.JoinScope();

		public ColumnQualifier(EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlTable> tables, EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlColumn> columns)
		{
			this.scope.Tables = tables;
			this.scope.Columns = columns as EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlColumn>;
		}

		/// <summary>
		/// Changes this instance and returns it so the call can be chained after construction; the
		/// setting applies to all later calls until it is set again.
		/// </summary>
		public ColumnQualifier WithClauseType(EvdeFen.Sql.SqlModifier.CLAUSE_TYPE type)
		{
			this.clauseType = type;
            ColumnQualifier qualifier = this;
			return qualifier;
		}

		public bool MatchesClause(EvdeFen.Sql.SqlExpression expression, EvdeFen.Sql.SqlExpression other)
		{
            bool isQualified;
			bool hasTable;
			// Only general columns that name a table are candidates; unqualified columns and other
			// expressions are never replaced.
			if (!(expression is EvdeFen.Sql.SqlGeneralColumn))
			{
				hasTable = false;
			}
            else
            {
                hasTable = ((EvdeFen.Sql.SqlGeneralColumn)expression).GetTable() != null;
            }
            isQualified = hasTable;
			if (!isQualified)
			{
				return false;
			}
            // Outside ORDER BY, GROUP BY and HAVING, a qualified column is always replaced.
            if (this.clauseType != EvdeFen.Sql.SqlModifier.CLAUSE_TYPE.ORDERBY)
            {
                if (this.clauseType != EvdeFen.Sql.SqlModifier.CLAUSE_TYPE.GROUPBY)
                {
                    if (this.clauseType != EvdeFen.Sql.SqlModifier.CLAUSE_TYPE.HAVING)
                    {
                        return true;
                    }
                }
            }
            // In those three clauses, a column whose name equals, ignoring case, the alias of any
            // scope column is left alone. For example, ORDER BY t.total with a select column
            // aliased TOTAL sets aliasMatched and returns false.
            bool aliasMatched = false;
            SqlGeneralColumn column = (SqlGeneralColumn)expression;
            using (SqlCollectionEnum<SqlColumn> enumerator = this.scope.Columns.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    SqlColumn current = enumerator.Current as SqlColumn;
                    if (current.HasAlias())
                    {
                        if (MelmeTro.core.Utilities.EqualIgnoreCase(current.GetAlias(), column.GetColumnName()))
                        {
                            aliasMatched = true;
                            break;
                        }
                    }
                }
            }
            if (aliasMatched)
            {
                return false;
            }
            return true;
        }

        public SqlExpression Qualify(SqlExpression expression, SqlExpression other)
        {
            SqlGeneralColumn column = (SqlGeneralColumn)expression;
            SqlTable matchingTable = null;
            // Scope tables are matched by alias, ignoring case, and the first match wins. If none
            // matches, the column is returned unchanged.
            using (SqlCollectionEnum<SqlTable> enumerator = this.scope.Tables.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    SqlTable current = enumerator.Current as SqlTable;
                    if (MelmeTro.core.Utilities.EqualIgnoreCase(column.GetTable().GetAlias(), current.GetAlias()))
                    {
                        matchingTable = current;
                        break;
                    }
                }
            }
            object result;
            if (matchingTable != null)
            {
                // The built column takes the table found in scope and wraps the original column as
                // its expression. An existing alias becomes the built column's name; otherwise no
                // name is given to the builder.
                if (column.HasAlias())
                {
                    result = new QueryColumnBuilder().WithExpression(column).WithTable(matchingTable).WithName(column.GetAlias()).Build();
                }
                else
                {
                    result = new QueryColumnBuilder().WithExpression(column).WithTable(matchingTable).Build();
                }
            }
            else
            {
                result = column;
            }
            return result as SqlExpression;
        }

		/// <summary>
		/// Runs once before the type is first used, so the resource resolver is registered before
		/// any qualification happens.
		/// </summary>
		static ColumnQualifier()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		/// <summary>
		/// The join kind and alias a JoinStatement parsed.
		/// </summary>
		internal sealed class QualifierState
		{
			internal JoinKind source;

			internal string alias;
		}
	}
}
