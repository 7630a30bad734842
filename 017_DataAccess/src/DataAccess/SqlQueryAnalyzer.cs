/*
 * Answers yes/no questions about parsed SQL queries: whether select columns are aggregates,
 * whether a query without GROUP BY selects only countable aggregate columns, and whether a join
 * tree is nested and has usable join conditions. All members are static. The join checks walk each
 * table's join chain with recursion: nested joins are entered through GetNestedJoin and the chain
 * continues through GetJoin().GetTable(). The static constructor runs a resolver registration
 * once, before any member runs.
 */
using System;

using EvdeFen.Sql;

using MelmeTro.core;

namespace DataAccess
{
	/// <summary>
	/// This class is internal helper class can be used for query optimization.
	/// </summary>
	internal sealed class SqlQueryAnalyzer
	{

		static SqlQueryAnalyzer()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		/// <summary>
		/// Returns true at the first column that IsAggregateExpression rejects, so one plain column
		/// is enough. An empty collection gives false.
		/// </summary>
		public static bool ContainsNonAggregateColumn(SqlCollection<SqlColumn> columns)
		{
			bool result = false;
            foreach (SqlColumn column in columns)
            {
				bool isAggregate = IsAggregateExpression(column);
				result = !isAggregate;
                if (result) {
					result = true;
					break;
                }
            }
			return result;
		}

		/// <summary>
		/// Only formula columns can be aggregates, so any other expression gives false. A known
		/// aggregate counts unless its single argument is a literal value. Any other function
		/// counts if one of its arguments is an aggregate, found by recursion, so an aggregate
		/// wrapped in an outer function still gives true.
		/// </summary>
		public static bool IsAggregateExpression(SqlExpression expression)
		{
			SqlFormulaColumn formula;
			SqlCollection<SqlExpression> parameters;
			bool result;
			bool isKnownAggregation;
			bool hasConstantArgument;

			result = false;
			if (expression is SqlFormulaColumn) {
				formula = expression as SqlFormulaColumn;
				parameters = formula.GetParameters() as SqlCollection<SqlExpression>;
				isKnownAggregation = SqlUtilities.IsKnownAggragation(formula.GetColumnName());
				if (isKnownAggregation) {
					hasConstantArgument = false;
					if (parameters.Size() == 1 && parameters.Get(0) is SqlValueExpression) {
						hasConstantArgument = true;
					}
					if (!hasConstantArgument) {
						result = true;
					}
				} else {
                    foreach (SqlExpression parameter in parameters)
                    {
						if (IsAggregateExpression(parameter)) {
							result = true;
							break;
						}
                    }
				}
			}
			return result;
		}

		protected internal static bool IsSingleTableSelect(SqlQueryStatement query) {
			bool result;
			bool hasSeveralTables, isSelect;

			result = false;
			isSelect = query is SqlSelectStatement;
			if (isSelect) {
				hasSeveralTables = (query as SqlSelectStatement).GetTables().Size() > 1;
				if (hasSeveralTables) {
					result = true;
				}
			}
			return result;
		}

		/// <summary>
		/// Returns true only when the query has no GROUP BY and its columns include at least one
		/// countable formula and nothing else. Constant columns are skipped and do not affect the
		/// result. An empty column list gives false.
		/// </summary>
		protected internal static bool HasGroupedAggregate(SqlQueryStatement query) {
			bool hasCountable = false;
			bool hasOther = false;
			SqlCollection<SqlColumn> columns;
			SqlFormulaColumn formula;
			SqlCollection<SqlExpression> parameters;
			string columnName;

			if (query.GetGroupBy().Size() > 0) {
				return false;
			}
			columns = (SqlCollection<SqlColumn>)query.GetColumns();
			foreach (SqlColumn column in columns) {
				if (!(column is SqlFormulaColumn)) {
					if (column is SqlConstantColumn) {
						continue;
					}
					hasOther = true;
					continue;
				}
				formula = column as SqlFormulaColumn;
				columnName = formula.GetColumnName();
				// Any of these three function names ends the check with false, whatever the other
				// columns are.
				if (Utilities.EqualIgnoreCase("SUM", Utilities.ToUpper(columnName))
					|| Utilities.EqualIgnoreCase("AVG", Utilities.ToUpper(columnName))
					|| Utilities.EqualIgnoreCase(ReturnValueCommand.DecodeTableEntry(1079446674, 25, 6, 5L), Utilities.ToUpper(columnName))) {
					return false;
				}
				// For a known aggregate, only the first argument is checked: a literal value
				// counts as countable, and anything else marks the query as not qualifying.
				if (SqlUtilities.IsKnownAggragation(columnName)) {
					parameters = (SqlCollection<SqlExpression>)formula.GetParameters();
					if (parameters.Get(0) is SqlValueExpression) {
						hasCountable = true;
					} else {
						hasOther = true;
					}
					continue;
				}
				// Other formulas count only when the query has no table, or its table name matches
				// the resolved name.
				if (query.GetTable() == null || Utilities.EqualIgnoreCase(StringResolver.DecodeString(5L, null, 994180715, 5), query.GetTableName())) {
					hasCountable = true;
				} else {
					hasOther = true;
				}
			}
			if (hasOther) {
				return false;
			}
			return hasCountable;
		}

		/// <summary>
		/// Looks for a nested join table anywhere along the join chain. It returns true at the
		/// first one found and false when the chain ends without one.
		/// </summary>
		protected internal static bool HasJoinedTable(SqlTable table) {
			bool result = false;
			SqlJoin join;
			bool isNested;
			bool hasJoin;

			isNested = table.IsNestedJoinTable();
			if (isNested) {
				return true;
			}
			hasJoin = table.HasJoin();
            if (hasJoin) {
				join = table.GetJoin();
				result = HasJoinedTable(join.GetTable());
				return result;
			}
			result = false;
			return result;
		}

		/// <summary>
		/// Validates the nested join first, then the join leaving this table, then continues from
		/// the right table. The left side is the table itself, or the last table of its nested
		/// chain. The right side is the innermost table of the joined side.
		/// </summary>
		protected internal static bool ValidateJoinTree(SqlTable table)
		{
			bool result;
			SqlJoin join;
			SqlTable leftTable;
			SqlTable rightTable;
			bool conditionValid;

			if (table.IsNestedJoinTable()) {
				result = ValidateJoinTree(table.GetNestedJoin());
			} else {
				result = true;
			}
			if (!result) {
				return false;
			}
			if (!table.HasJoin()) {
				return true;
			}
			join = table.GetJoin();
			leftTable = table;
			if (table.IsNestedJoinTable()) {
				leftTable = GetLastJoinedTable(table.GetNestedJoin());
			}
			rightTable = GetInnermostTable(join.GetTable());
			// MatchesJoinCondition is called first but returns false for anything that is not a
			// SqlCriteria, so a null condition reaches the null test and is accepted.
			conditionValid = MatchesJoinCondition(join.GetCondition(), leftTable, rightTable) || join.GetCondition() == null;
			if (!conditionValid) {
				return false;
			}
			result = ValidateJoinTree(rightTable);
			return result;
		}

		/// <summary>
		/// Follows GetJoin().GetTable() until a table has no join, and returns that last table.
		/// </summary>
		private static SqlTable GetLastJoinedTable(SqlTable table)
		{
			SqlTable result;

			result = table;
			if (table.HasJoin()) {
				result = GetLastJoinedTable(table.GetJoin().GetTable());
			}
			return result;
		}

		/// <summary>
		/// Descends through GetNestedJoin until the table is no longer a nested join table.
		/// </summary>
		private static SqlTable GetInnermostTable(SqlTable table)
		{
			SqlTable result;

			result = table;
			if (table.IsNestedJoinTable()) {
				result = GetInnermostTable(table.GetNestedJoin());
			}
			return result;
		}

		/// <summary>
		/// Accepts only a single criteria whose sides are both general columns. It returns true
		/// when the two columns point at the left and right tables in either order, matched by
		/// valid name or by alias. For example, with left table a and right table b, both a.id =
		/// b.id and b.id = a.id match.
		/// </summary>
		protected internal static bool MatchesJoinCondition(SqlConditionNode condition, SqlTable leftTable, SqlTable rightTable)
		{
			bool result = false;
			SqlGeneralColumn leftColumn;
			SqlGeneralColumn rightColumn;
			bool forwardNames;
			bool backwardNames;
			bool forwardAliases;
			bool backwardAliases;

			if (!(condition is SqlCriteria)) {
				return result;
			}
            if (!QueryRewriter.HasOnlyGeneralColumns(condition))
            {
				return false;
            }
            leftColumn = (condition as SqlCriteria).GetLeft() as SqlGeneralColumn;
			rightColumn = (condition as SqlCriteria).GetRight() as SqlGeneralColumn;
			if (Utilities.EqualIgnoreCase(leftTable.GetValidName(), leftColumn.GetTableName()))
			{
				forwardNames = Utilities.EqualIgnoreCase(rightTable.GetValidName(), rightColumn.GetTableName());
            }
            else
            {
				forwardNames = false;
            }
            if (Utilities.EqualIgnoreCase(leftTable.GetValidName(), rightColumn.GetTableName()))
			{
				backwardNames = Utilities.EqualIgnoreCase(rightTable.GetValidName(), leftColumn.GetTableName());
            }
            else
            {
				backwardNames = false;
            }
            if (Utilities.EqualIgnoreCase(leftTable.GetAlias(), leftColumn.GetTable().GetAlias()))
			{
				forwardAliases = Utilities.EqualIgnoreCase(rightTable.GetAlias(), rightColumn.GetTable().GetAlias());
            }
            else
            {
				forwardAliases = false;
            }
            if (Utilities.EqualIgnoreCase(leftTable.GetAlias(), rightColumn.GetTable().GetAlias()))
			{
				backwardAliases = Utilities.EqualIgnoreCase(rightTable.GetAlias(), leftColumn.GetTable().GetAlias());
            }
            else
            {
				backwardAliases = false;
            }
            if (forwardNames || backwardNames || forwardAliases || backwardAliases)
            {
				result = true;
            }
			return result;
		}

		/// <summary>
		/// A null join ends the chain and gives true. Otherwise every join along the chain must
		/// pass HasOnlyGeneralColumns, and the first one that fails gives false.
		/// </summary>
		protected internal static bool ChainHasCondition(SqlJoin join)
		{
			bool result = true;
			bool hasCondition;
			bool nextResult;

			if (join == null) {
				return result;
			}
			hasCondition = QueryRewriter.HasOnlyGeneralColumns(join.GetCondition());
            if (!hasCondition)
            {
				return false;
            }
            nextResult = ChainHasCondition(join.GetTable().GetJoin());
			return nextResult;
		}

	}
}
