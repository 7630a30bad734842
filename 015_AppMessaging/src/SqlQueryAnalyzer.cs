/*
 * Static checks over parsed query trees: whether select columns use aggregates, how a column is
 * found among a nested query's result columns, which tables a FROM clause reaches, and whether
 * join chains and their conditions follow simple column-to-column patterns. There are no fields;
 * results are returned, except that CollectTables fills the list passed to it. The aggregate
 * checks recurse through formula parameters, and table gathering walks join, nested join and cross
 * apply links. The join checks rest on IsColumnComparisonOnly, with GetHeadTable and GetTailTable
 * finding the tables at each end of a join.
 */
using System;
using EvdeFen.Sql;

namespace App.Messaging
{
	sealed class SqlQueryAnalyzer
	{
		/// <summary>
		/// IsConstantAggregateQuery treats a FROM table with this name like no table, so constants
		/// selected from it count as constant values.
		/// </summary>
		protected internal const string NoTableQueryTableName = "NO_TABLE_QUERY_TABLE";

		/// <summary>
		/// カラムリストの中に集約関数が含まれているかどうかを調べます。
		/// </summary>
		/// <param name="columns">調べるカラムの集合</param>
		/// <returns>集約関数を含んでいる場合はtrue、含んでいない場合はfalseを返却</returns>
		public static bool HasAggregateColumn(SqlCollection<SqlColumn> columns)
		{
			bool aggFunction = false;
			foreach (SqlColumn nodeColumn in columns)
			{
				// Stops at the first column that holds an aggregate; an empty collection gives
				// false.
				if (HasNonLiteralAggregate(nodeColumn))
				{
					aggFunction = true;
					break;
				}
			}
			return aggFunction;
		}

		/// <summary>
		/// カラムの中に集約関数が含まれているかどうかを調べます。
		/// </summary>
		/// <param name="column">調べるカラム</param>
		/// <returns>集約関数を含んでいる場合はtrue、含んでいない場合はfalseを返却</returns>
		public static bool HasNonLiteralAggregate(SqlExpression column)
		{
			bool haveAgg = false;
			// Only formula columns are examined; any other expression type gives false without
			// anything inside it being looked at.
			if (column is SqlFormulaColumn)
			{
				SqlFormulaColumn castedCol = (SqlFormulaColumn)column;
				SqlCollection<SqlExpression> parameterList = castedCol.GetParameters();
				if (!SqlUtilities.IsKnownAggragation(castedCol.GetColumnName()))
				{
					// A function that is not a known aggregate counts if any of its parameters
					// does, so ROUND(SUM(x), 2) is true through SUM(x) when SUM is among the known
					// aggregates.
					foreach(SqlExpression cParam in parameterList)
					{
						if (HasNonLiteralAggregate(cParam))
						{
							haveAgg = true;
							break;
						}
					}
				}
				else
				{
					bool isValueParameterOnly = false;
					// A known aggregate over a single literal, such as MAX(1), is not counted; any
					// other argument list, including an empty one, is counted.
					if (1 == parameterList.Size() && parameterList.Get(0) is SqlValueExpression)
					{
						isValueParameterOnly = true;
					}
					if (!isValueParameterOnly) 
						haveAgg = true;
				}
			}
			return haveAgg;
		}

		/// <summary>
		/// 指定されたカラム名が指定されたテーブルに存在するかどうかを調べ、ある場合は該当のテーブルのrsultcolを返します。
		/// </summary>
		/// <param name="baseColumn">探すカラム</param>
		/// <param name="viewTableAsQuery">探すテーブル</param>
		/// <returns>与えられたテーブルに存在する場合はrsultcol、無い場合はnull</returns>
		protected internal static SqlColumn FindMatchingColumn(SqlColumn baseColumn, SqlTable viewTableAsQuery)
		{
			// Scans the nested query's result columns in order. A wildcard base column takes the
			// first result column, and a plain base column takes the first result column whose
			// alias matches its name. A wildcard result column is expanded by searching the nested
			// query tables under the inner query's FROM table.
			SqlColumn foundCol = null;
			SqlQueryStatement innerQueryStatement = viewTableAsQuery.GetQuery();
			SqlCollection<SqlColumn> resultcolList = innerQueryStatement.GetColumns();
			// ビューにデータベース接続を指定して取得した場合、ワイルドカードビューを作っていない場合にワイルドカード行が残る場合ある
			// ワイルドカードビューを作成した場合は、実カラム名が入るため、通常色のように検索することが出来る
			SqlCollection<SqlColumn> wildcardHitCols = new SqlCollection<SqlColumn>();
			foreach (SqlColumn cResultCol in resultcolList)
			{
				if (baseColumn is SqlWildcardColumn)
				{
					foundCol = cResultCol;
					break;
				}
				else if (cResultCol is SqlWildcardColumn)
				{
					// The select has no columns and only the inner FROM table;
					// SqlUtilities.GetTables lists its nested query tables through
					// NestedQueryTableMatch.
					SqlSelectStatement innerSelectStatement = new SqlSelectStatement(null);
					innerSelectStatement.SetTable(innerQueryStatement.GetTable());
					innerSelectStatement.SetColumns(new SqlCollection<SqlColumn>());

					SqlCollection<SqlTable> tableList = new SqlCollection<SqlTable>();
					try
					{
						// If the listing throws, the list stays empty and this wildcard row yields
						// no hits.
						tableList = SqlUtilities.GetTables(innerSelectStatement, new NestedQueryTableMatch());
					}
					catch (Exception)
					{
					}

					foreach (SqlTable cTable in tableList)
					{
						// Each table is searched recursively and the non-null results are
						// gathered. The scan then goes on to the next result column rather than
						// stopping.
						foundCol = FindMatchingColumn(baseColumn, cTable);
						if (foundCol != null)
						{
							wildcardHitCols.Add(foundCol);
						}
					}
					continue;
				}
				else if (!(cResultCol is SqlWildcardColumn) && StringUtil.MatchesIgnoreCase(baseColumn.GetColumnName(), cResultCol.GetAlias()))
				{
					foundCol = cResultCol;
					break;
				}
			}

			// Gathered wildcard hits override any direct match. Each non-wildcard hit replaces
			// foundCol in turn, so the last one wins, and a wildcard hit is used only when it is
			// the single hit.
			foreach (SqlColumn cWildCol in wildcardHitCols)
			{
				if (!(cWildCol is SqlWildcardColumn) || wildcardHitCols.Size() <= 1)
					foundCol = cWildCol;
			}

			return foundCol;
		}

		/// <summary>
		/// このテーブルに関連する Table を再帰的に取得します
		/// </summary>
		/// <param name="subqueryTablePossibleList"></param>
		/// <param name="table"></param>
		protected internal static void CollectTables(SqlCollection<SqlTable> subqueryTablePossibleList, SqlTable table)
		{
			// Appends depth-first: first the table itself, then everything reached through its
			// join, and after that its own cross apply pseudo tables in chain order. A null table
			// adds nothing.
			if (table == null)
				return;

			if (table.IsNestedQueryTable())
			{
				subqueryTablePossibleList.Add(table);
			}
			else if (table.IsNestedJoinTable())
			{
				// INNER JOIN など直接 () で囲んでおらず、なおかつ複数のJoinがついている場合
				// 元テーブルが nested table なので (表A INNER JOIN 表B INNER JOIN 表C) INNER JOIN D
				// のようになってしまっている。
				// 本来は表A - 表B - 表Cのように JOIN し、それを nested table にする場合において、
				// 最後のみ () および別名が付いた形の表となる。これらを全て表 Qと別名が付けられた形にする
				if (table.HasAlias())
				{
					// 別名がついていない場合は結果セットを再度 select するだけのダミーであるため表Qにする必要がない
					// （例えば、Join部分を含まずにテーブル名だけを指している場合はこれにあたる。)
					subqueryTablePossibleList.Add(table);
				}
				// The tables inside the parentheses are collected whether or not the nested join
				// itself was added.
				CollectTables(subqueryTablePossibleList, table.GetNestedJoin());
			}
			else
			{
				// Simple query
				if (table.HasAlias())
				{
					// Simple tables are added as new objects holding only the name and any alias.
					subqueryTablePossibleList.Add(new SqlTable(table.GetName(), table.GetAlias()));
				}
				else
				{
					subqueryTablePossibleList.Add(new SqlTable(table.GetName()));
				}
			}

			if (table.HasJoin())
			{
				CollectTables(subqueryTablePossibleList, table.GetJoin().GetTable());
			}

			for (SqlCrossApply crossApply = table.GetCrossApply(); crossApply != null; crossApply = crossApply.GetCrossApply())
			{
				SqlTable pseudoTable = crossApply.GetPseudoTable();
				subqueryTablePossibleList.Add(pseudoTable);
			}
		}

		/// <summary>
		/// 指定された SqlQueryStatement の FROM 句に関連するテーブルの一覧を返却します。
		/// </summary>
		/// <param name="selectStatement"></param>
		protected internal static SqlCollection<SqlTable> GetQueryTables(SqlQueryStatement selectStatement)
		{
			SqlCollection<SqlTable> viewTableAsQueryList = new SqlCollection<SqlTable>();
			// When the select has more than one FROM table, each of them is collected. Otherwise
			// only the single FROM table is collected, with its joins, so FROM a x JOIN b gives [a
			// x, b].
			if (HasMultipleTables(selectStatement))
			{
				foreach (SqlTable tableList in ((SqlSelectStatement)selectStatement).GetTables())
				{
					CollectTables(viewTableAsQueryList, tableList);
				}
			}
			else
			{
				CollectTables(viewTableAsQueryList, selectStatement.GetTable());
			}
			return viewTableAsQueryList;
		}

		/// <summary>
		/// 指定された SqlQueryStatement 内に FROM 句に複数の SqlTable が存在する場合に、true を返却します。
		/// </summary>
		/// <param name="selectStatement">探す先の SqlQueryStatement</param>
		/// <returns>SqlQueryStatement が SqlSelectStatement 型で、複数テーブルが FROM 句に含まれる場合は true、含まれない場合は false を返却</returns>
		protected internal static bool HasMultipleTables(SqlQueryStatement selectStatement)
		{
			bool result = false;
			// Only a SqlSelectStatement can report several FROM tables; other statement types give
			// false.
			if (selectStatement is SqlSelectStatement)
			{
				if (((SqlSelectStatement)selectStatement).GetTables().Size() > 1)
				{
					result = true;
				}
			}
			return result;
		}

		/// <summary>
		/// 文が単純なものであるかどうかを判定します。
		/// 
		/// とても簡易的な判定のため、min(col) col1から col のようにmin関数がついている場合 col1 と col で別名がついていると判断して
		/// 単純でないと判定になってしまうが、下位互換のため残します。
		/// </summary>
		/// <param name="selectStatement">判定するStatement</param>
		/// <returns>単純な文である場合はtrue、単純な文でない場合はfalse</returns>
		protected internal static bool IsConstantAggregateQuery(SqlQueryStatement selectStatement)
		{
			// A GROUP BY rules the query out.
			if (selectStatement.GetGroupBy().Size() > 0)
			{
				return false;
			}

			bool haveConstValue = false;
			bool haveColumn = false;
			foreach (SqlColumn resultCol in selectStatement.GetColumns())
			{
				if (resultCol is SqlFormulaColumn)
				{
					SqlFormulaColumn resultColFunction = (SqlFormulaColumn)resultCol;
					string funcName = resultColFunction.GetColumnName();
					// SUM, COUNT and COUNT_BIG end the check with false even over a literal. Other
					// known aggregates are sorted by whether their first parameter is a literal.
					if (StringUtil.EqualsIgnoreCase("SUM", StringUtil.Normalize(funcName)) || StringUtil.EqualsIgnoreCase("COUNT", StringUtil.Normalize(funcName)) || StringUtil.EqualsIgnoreCase("COUNT_BIG", StringUtil.Normalize(funcName)))
					{
						return false;
					}
					if (SqlUtilities.IsKnownAggragation(funcName))
					{
						if (resultColFunction.GetParameters().Get(0) is SqlValueExpression)
						{
							haveConstValue = true;
						}
						else
						{
							haveColumn = true;
						}
					}
				}
				else if (resultCol is SqlConstantColumn)
				{
					// A constant counts only when the query has no real FROM table; constants over
					// a real table set neither flag.
					if (selectStatement.GetTable() == null || StringUtil.EqualsIgnoreCase(NoTableQueryTableName, selectStatement.GetTableName()))
					{
						haveConstValue = true;
					}
				}
				else
				{
					haveColumn = true;
				}
			}
			// The result is true only with at least one constant and no column. SELECT MAX(1)
			// gives true; SELECT MAX(1), name gives false; SELECT 1 FROM t gives false because no
			// flag is set.
			return !haveColumn && haveConstValue;
		}

		/// <summary>
		/// JOIN の連鎖の中に Nested Join のテーブルが含まれているかどうか
		/// </summary>
		/// <param name="thisTable">テーブル</param>
		/// <returns>Nested Join のテーブルを含む場合は true、含まない場合は false を返却</returns>
		protected internal static bool HasNestedJoin(SqlTable thisTable)
		{
			bool isLeafTable = false;
			// Follows the join chain from this table and stops at the first nested join table; a
			// chain with no nested join table gives false.
			if (thisTable.IsNestedJoinTable())
			{
				isLeafTable = true;
			}
			else if (thisTable.HasJoin())
			{
				isLeafTable = HasNestedJoin(thisTable.GetJoin().GetTable());
			}
			return isLeafTable;
		}

		/// <summary>
		/// 指定された SqlTable が、左側に Join するテーブルとして成り得るかどうか
		/// SqlTable の型が "SqlNestedJoinTable" の場合。表Aだけしか含まれていないと single table になる。
		/// "SqlSimpleTable" の場合、一応 single table になる可能性有り。
		/// </summary>
		/// <returns></returns>
		protected internal static bool HasValidJoinChain(SqlTable table)
		{
			bool result = false;
			if (table.IsNestedJoinTable())
			{
				// A nested join is valid only if the chain inside its parentheses is valid too.
				result = HasValidJoinChain(table.GetNestedJoin());
			}
			else
			{
				// simple か hand sql の場合 true
				result = true;
			}

			if (result)
			{
				// SqlJoin は深さ優先で生成されているため、このような Loop が使える。
				if (table.HasJoin())
				{
					SqlJoin join = table.GetJoin();
					SqlTable leftTable = table;
					if (table.IsNestedJoinTable())
					{
						// The left side is the last table of the chain inside a nested join. The
						// right side is the innermost first table of the joined side, so the ON
						// condition is checked against the two tables next to the join.
						leftTable = GetTailTable(table.GetNestedJoin());
					}
					SqlTable rightTable = GetHeadTable(join.GetTable());
					// A missing ON condition passes. Otherwise it must be a single
					// column-to-column criterion naming both tables, so an AND of two comparisons
					// fails here.
					bool isValidJoin = IsJoinConditionBetween(join.GetCondition(), leftTable, rightTable) || (join.GetCondition() == null);
					JoinType sqlCategory = join.GetJoinType();
					if (isValidJoin)
					{
						result = true;
					}
					else
					{
						result = false;
					}
					if (result)
					{
						// Validation carries on down the chain from the right-hand table.
						result = HasValidJoinChain(rightTable);
					}
				}
				else
				{
					result = true;
				}
			}
			return result;
		}

		/// <summary>
		/// このCriteria が引数で指定されたテーブルを　併合する Join の ON 条件として使われているかどうかを判定します。
		/// </summary>
		/// <param name="searchCriteria"></param>
		/// <param name="table1"></param>
		/// <param name="table2"></param>
		/// <returns></returns>
		protected internal static bool IsJoinConditionBetween(SqlConditionNode searchCriteria, SqlTable table1, SqlTable table2)
		{
			bool result = false;

			if (searchCriteria is SqlCriteria)
			{
				if (IsColumnComparisonOnly(searchCriteria))
				{
					SqlGeneralColumn leftColumn = (SqlGeneralColumn)((SqlCriteria)searchCriteria).GetLeft();
					SqlGeneralColumn rightColumn = (SqlGeneralColumn)((SqlCriteria)searchCriteria).GetRight();
					// Tables are matched against the columns' qualifiers, either by valid name or
					// by alias through the columns' tables. Each pairing is tried in both orders,
					// so the ON condition may name either table first.
					bool left1right2 = (StringUtil.EqualsIgnoreCase(table1.GetValidName(), leftColumn.GetTableName()) && StringUtil.EqualsIgnoreCase(table2.GetValidName(), rightColumn.GetTableName()));
					bool left2right1 = (StringUtil.EqualsIgnoreCase(table1.GetValidName(), rightColumn.GetTableName()) && StringUtil.EqualsIgnoreCase(table2.GetValidName(), leftColumn.GetTableName()));
					bool left1right2wAlias = (StringUtil.EqualsIgnoreCase(table1.GetAlias(), leftColumn.GetTable().GetAlias()) && StringUtil.EqualsIgnoreCase(table2.GetAlias(), rightColumn.GetTable().GetAlias()));
					bool left2right1wAlias = (StringUtil.EqualsIgnoreCase(table1.GetAlias(), rightColumn.GetTable().GetAlias()) && StringUtil.EqualsIgnoreCase(table2.GetAlias(), leftColumn.GetTable().GetAlias()));
					if (left1right2 || left2right1 || left1right2wAlias || left2right1wAlias)
					{
						result = true;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// 指定された Join の連鎖の条件がすべて理解可能なパターンであるかどうかを返却します。
		/// </summary>
		/// <param name="join">判定する Join</param>
		/// <returns>適切な Join かどうか</returns>
		protected internal static bool IsJoinChainSimple(SqlJoin join)
		{
			bool result = true;
			if (join != null)
			{
				// Every ON condition along the chain must pass IsColumnComparisonOnly; a null
				// join, which is how the chain ends, gives true.
				result = IsColumnComparisonOnly(join.GetCondition());
				if (result)
				{
					result = IsJoinChainSimple(join.GetTable().GetJoin());
				}
			}
			return result;
		}

		/// <summary>
		/// 指定された条件が理解可能なパターンかどうか
		/// </summary>
		/// <param name="condition">調べる条件式</param>
		/// <returns>SqlCriteria で左右共に SqlGeneralColumn である場合は true、それ以外の場合は false</returns>
		protected internal static bool IsColumnComparisonOnly(SqlConditionNode condition)
		{
			bool simple = true;
			if (condition is SqlCriteria)
			{
				SqlCriteria critera = (SqlCriteria)condition;
				SqlExpression left = critera.GetLeft();
				SqlExpression right = critera.GetRight();
				// A single criterion qualifies only when both sides are plain column references,
				// so a.x = 1 fails.
				if (!(left is SqlGeneralColumn) || !(right is SqlGeneralColumn))
				{
					simple = false;
				}
			}
			else if (condition is SqlCondition)
			{
				SqlCondition critera = (SqlCondition)condition;
				// An OR is accepted without looking at its branches, while any other logical
				// operator requires both branches to qualify. Node types other than criteria and
				// conditions, and null, give true.
				if (SqlLogicalOperator.Or == critera.GetLogicOp())
				{
					simple = true;
				}
				else
				{
					simple = IsColumnComparisonOnly((SqlConditionNode)critera.GetLeft());
					if (simple)
					{
						simple = IsColumnComparisonOnly((SqlConditionNode)critera.GetRight());
					}
				}

			}
			return simple;
		}

		/// <summary>
		/// 指定された条件が、 (+) をはじめとする Left Outer Join などのパターンに該当するかどうかを返します。
		/// </summary>
		/// <param name="condition"></param>
		/// <param name="tables"></param>
		/// <returns>Left Outer, Right Outer 当に該当する場合は true、それ以外の場合は false を返却</returns>
		protected internal static bool AreAllTablesJoined(SqlConditionNode condition, SqlCollection<SqlTable> tables)
		{
			int i = 0;
			bool result = true;
			// Checks neighbouring pairs (0,1), (1,2) and so on against the same condition, and
			// stops at the first pair that fails. Fewer than two tables gives true.
			while (i + 1 < tables.Size())
			{
				SqlTable table1 = tables.Get(i);
				SqlTable table2 = tables.Get(++i);
				result = IsJoinedByCondition(condition, table1, table2);
				if (!result)
					break;
			}
			return result;
		}

		protected internal static bool IsJoinedByCondition(SqlConditionNode condition, SqlTable table1, SqlTable table2)
		{
			bool result = false;
			if (condition is SqlCondition)
			{
				// Multiple conditions
				SqlCondition cond = (SqlCondition)condition;
				// Only an AND is searched, left branch first, and each branch only if it is a
				// column comparison. An OR or any other node gives false.
				if (cond.GetLogicOp() == SqlLogicalOperator.And)
				{
					SqlExpression left = cond.GetLeft();
					SqlExpression right = cond.GetRight();
					if (left is SqlConditionNode && IsColumnComparisonOnly((SqlConditionNode)left))
					{
						result = IsJoinedByCondition((SqlConditionNode)left, table1, table2);
					}
					if (!result && right is SqlConditionNode && IsColumnComparisonOnly((SqlConditionNode)right))
					{
						result = IsJoinedByCondition((SqlConditionNode)right, table1, table2);
					}
				}
			}
			else if (condition is SqlCriteria && IsColumnComparisonOnly(condition))
			{
				// Single condition
				// _table1、_table2 の名称がnull でもそのまま処理。
				if (SqlUtilities.IsSimpleTable(table1) && SqlUtilities.IsSimpleTable(table2))
				{
					result = MatchesTableNames((SqlCriteria)condition, table1.GetAlias(), table2.GetAlias());
				}
				else if (SqlUtilities.IsSimpleTable(table1))
				{
					// 左外部結合の Nested Query になる
					if (table2.IsNestedQueryTable())
					{
						result = true;
					}
				}
				else if (SqlUtilities.IsSimpleTable(table2))
				{
					// 右外部結合の Nested Query になる
					if (table1.IsNestedQueryTable())
					{
						result = true;
					}
				}
				else
				{
					if (table1.IsNestedQueryTable() && table2.IsNestedQueryTable())
					{
						// 全外部などの場合
						result = true;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// 指定された Criteria に指定されたテーブル名が含まれているかどうかを返します。
		/// table1 と table2 はそれぞれ、LeftOuter、RightOuter、FullOuter などを判定するために使用されます。
		/// </summary>
		/// <param name="criteria">判定するCriteria</param>
		/// <param name="table1">テーブル名1</param>
		/// <param name="table2">テーブル名2</param>
		/// <returns>テーブル名、エイリアス名と視点するSqlGeneralColumn を含む場合は true、それ以外の場合は false を返却</returns>
		protected internal static bool MatchesTableNames(SqlCriteria criteria, string table1, string table2)
		{
			bool result = false;
			// The casts hold for criteria that passed IsColumnComparisonOnly, as in
			// IsJoinedByCondition. Either order of the two names across the left and right sides
			// is accepted.
			SqlColumn left = (SqlColumn)criteria.GetLeft();
			SqlColumn right = (SqlColumn)criteria.GetRight();
			if (StringUtil.MatchesIgnoreCase(table1, left.GetTableName()) && StringUtil.MatchesIgnoreCase(table2, right.GetTableName()))
			{
				result = true;
			}
			else if (StringUtil.MatchesIgnoreCase(table1, right.GetTableName()) && StringUtil.MatchesIgnoreCase(table2, left.GetTableName()))
			{
				result = true;
			}
			return result;
		}

		/// <summary>
		/// Join の連鎖の末尾にあたるテーブルを返却
		/// </summary>
		/// <param name="table"></param>
		/// <returns></returns>
		private static SqlTable GetTailTable(SqlTable table)
		{
			SqlTable result = table;
			// Follows join links to the last table of the chain; a table with no join is its own
			// tail.
			if (table.HasJoin())
			{
				result = GetTailTable(table.GetJoin().GetTable());
			}
			return result;
		}

		/// <summary>
		/// NestedJoin されている場合は、その根分にあたるテーブルを返却
		/// </summary>
		/// <param name="table"></param>
		/// <returns></returns>
		private static SqlTable GetHeadTable(SqlTable table)
		{
			SqlTable result = table;
			// Descends through nested joins to the first table that is not one, which is the first
			// table inside the innermost parentheses.
			if (table.IsNestedJoinTable())
			{
				result = GetHeadTable(table.GetNestedJoin());
			}
			return result;
		}
	}
}
