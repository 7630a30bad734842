/*
 * Validates join conditions and nested tables in parsed SQL. As a visitor, it reacts only to
 * condition nodes: when a criterion compares two columns, each column's table alias must be found
 * among the current tables or the archived tables given to the constructor, or an exception is
 * thrown. The static ExpandNestedTables validates a nested query, or a nested join wrapped in a
 * SELECT, by running a table-collecting visitor and then a JoinTableVisitor over it.
 */
using System;

using EvdeFen.Sql;
using MelmeTro;
using MelmeTro.core;
using System.Globalization;

namespace DataAccess 
{
	internal sealed class JoinConditionVisitor : ISqlQueryVisitor
	{
		/// <summary>
		/// Holds the two table collections set by the constructor and read by
		/// Visit(SqlConditionNode).
		/// </summary>
		MelmeTro.Formatters.sha2hash.TableSet state = new MelmeTro.Formatters.sha2hash.TableSet();

		/// <summary>
		/// Runs once, before the type's first use, so the registration precedes any visiting or
		/// validation.
		/// </summary>
		static JoinConditionVisitor()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		public JoinConditionVisitor(SqlCollection<SqlTable> tables, SqlCollection<SqlTable> archivedTables)
		{
			state.Tables = (tables as SqlCollection<SqlTable>);
			state.ArchivedTables = (archivedTables as SqlCollection<SqlTable>);
		}

		public void Visit(SqlTable T)
		{
		}

		public void Visit(SqlStatement S)
		{
		}

		public void Visit(SqlColumn C)
		{
		}

		/// <summary>
		/// Only column-to-column criteria are checked. Other nodes, column-to-value comparisons and
		/// columns with no table pass silently.
		/// </summary>
		public void Visit(SqlConditionNode R)
		{
			if (R is SqlCriteria)
			{
				SqlCriteria sqlCriteria = (R as SqlCriteria);
				if (sqlCriteria.GetLeft() is SqlColumn && sqlCriteria.GetRight() is SqlColumn)
				{
					SqlColumn sqlColumn = (sqlCriteria.GetLeft() as SqlColumn);
					SqlColumn sqlColumn2 = (sqlCriteria.GetRight() as SqlColumn);
					if (sqlColumn.GetTable() != null)
					{
						bool flag;
						// Current tables are searched first, and archived tables only when the
						// alias is not found there.
						if (JoinTableVisitor.ContainsAlias(sqlColumn.GetTable().GetAlias(), state.Tables))
						{
							flag = true;
						}
						else
						{
							flag = JoinTableVisitor.ContainsAlias(sqlColumn.GetTable().GetAlias(), state.ArchivedTables);
						}
						if (!flag)
						{
							string key = MelmeTro.Formatters.toitalic.Ⴃ(991533889, '\u0015', 1);
							string text = StringResolver.DecodeString(10L, null, 994180595, 4);
							throw ErrorMessages.CreateException(key, text, new object[1] { sqlColumn.GetTable().GetAlias() });
						}
					}
					// The right column is checked the same way as the left, with its own exception
					// arguments.
					if (sqlColumn2.GetTable() != null)
					{
						bool flag;
						if (JoinTableVisitor.ContainsAlias(sqlColumn2.GetTable().GetAlias(), state.Tables))
						{
							flag = true;
						}
						else
						{
							flag = JoinTableVisitor.ContainsAlias(sqlColumn2.GetTable().GetAlias(), state.ArchivedTables);
						}
						if (!flag)
						{
							string key = MelmeTro.Formatters.toitalic.Ⴃ(991533888, '(', 0);
							string text = StringResolver.DecodeString(8L, null, 994180594, 5);
							throw ErrorMessages.CreateException(key, text, new object[1] { sqlColumn2.GetTable().GetAlias() });
						}
					}
				}
			}
		}

		/// <summary>
		/// Tables that are neither nested queries nor nested joins return without any check.
		/// </summary>
		public static void ExpandNestedTables(SqlTable table)
		{
			if (table.IsNestedQueryTable())
			{
				SqlQueryStatement sqlQueryStatement = (table.GetQuery() as SqlQueryStatement);
				try
				{
					ValidateQuery(sqlQueryStatement);
				}
				catch (Exception ex)
				{
					// Only the inner message is carried into the MIRORELException. The original
					// exception is not attached.
					throw new MIRORELException(ReturnValueCommand.CreateSized(1079471847, 17, 8, 8L), Utilities.GetExceptionMessage((ex as Exception)));
				}
				// Returns here so that a nested query table is not also treated as a nested join.
				return;
			}
			if (!table.IsNestedJoinTable())
			{
				return;
			}
			SqlTable sqlTable = (table.GetNestedJoin() as SqlTable);
			try
			{
				SqlCollection<SqlColumn> sqlCollection = new SqlCollection<SqlColumn>();
				sqlCollection.Add(new SqlWildcardColumn());
				// A wildcard column list over the joined table gives the validators a full query
				// whose source is that join.
				SqlSelectStatement q = new SqlSelectStatement(sqlCollection, null, null, new SqlCollection<SqlOrderSpec>(), new SqlCollection<SqlExpression>(), false, sqlTable, new SqlCollection<SqlValueExpression>(), false, null, null, false, null);
				ValidateQuery(q as SqlSelectStatement);
			}
			catch (Exception ex2)
			{
				throw new MIRORELException(ReturnValueCommand.CreateSized(1079471850, 24, 5, 6L), Utilities.GetExceptionMessage((ex2 as Exception)));
			}
		}

		private static void ValidateQuery(SqlQueryStatement q)
		{
			SqlCollection<SqlTable> tables = new SqlCollection<SqlTable>();
			ISqlQueryVisitor visitor = new TableCollectingVisitor(tables, new AliasedTableMatch());
			q.Accept(visitor as TableCollectingVisitor);
			// Tables must be collected first, because the JoinTableVisitor is built with that
			// collection.
			q.Accept(new JoinTableVisitor(tables as SqlCollection<SqlTable>));
		}

		internal static short ConvertToShort(long value, short first, int second)
		{
			// Example: first 0 and second 72 give 72 XOR 0 = 72, so the value is converted, and
			// Convert.ToInt16 throws for values outside the short range. Any other pair returns 5.
			if ((second ^ first) - 72 == 0)
			{
				return Convert.ToInt16(value);
			}
			return 5;
		}

		internal static NumberFormatInfo GetCurrentNumberFormat(char first, char second)
		{
			// Example: '0' (48) and '\0' (0) give 48, so the current culture's format is returned.
			// Other pairs give null.
			if ((first ^ second) - 48 == 0)
			{
				return NumberFormatInfo.CurrentInfo;
			}
			return null;
		}
	}
}
