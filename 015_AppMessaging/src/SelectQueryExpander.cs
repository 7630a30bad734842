/*
 * Rewrites a SELECT on a table listed in SplitColumns into one SELECT per value of an IN list on a
 * split column. Rewrite skips connections whose transport flag is set. ExpandSelect first flattens
 * the whole WHERE tree with BuildCriteria, which fills Criteria and records the IN column in
 * LeftColumnName. Then, for each split column, it collects the IN values and builds equality
 * queries that keep the other conditions, returning null when nothing is rewritten.
 */
using System;
using EvdeFen.Sql;

namespace App.Messaging
{
	internal class SelectQueryExpander: IQueryRewriter
	{
		protected IDataConnection Connection;
		protected string TableName;
		protected ColumnInfoCollection ColumnLookup;
		/// <summary>
		/// Left column name of the last IN comparison that BuildCriteria met.
		/// </summary>
		protected string LeftColumnName = "";
		protected KeyValueMap<string, FilterCriterion> Criteria = new KeyValueMap<string, FilterCriterion>();

		/// <summary>
		/// Static, so every instance shares the same table-to-columns map, and keys are looked up
		/// by the lower-cased table name.
		/// </summary>
		protected static KeyValueMap<string, string[]> SplitColumns = new KeyValueMap<string, string[]>();

		public virtual void ResetState()
		{
		}
		public SQLQuery[] Rewrite(ConnectionBase connection, SQLQuery query)
		{
			// Returns null without storing the connection when the transport flag is set.
			if (connection.GetTransportFlag())
			{
				return null;
			}
			else
			{
				Connection = connection;
				return ExpandSelect(query);
			}
		}
		protected virtual SQLQuery[] ExpandSelect(SQLQuery query)
		{
			SQLQuery[] queries = null;
			if (query.GetQuery().GetStatementType() != StatementType.SELECT)
			{
				return null;
			}
			else
			{
				// Runs once over the whole WHERE tree to fill Criteria and LeftColumnName, and a
				// null tree gives empty text.
				BuildCriteria(query.GetQuery().GetStatement().GetCriteria(), "And");
				ResetState();
				SqlParser parser = query.GetQuery();
				TableName = parser.GetStatement().GetTableName().ToLower();
				if (HasSplitTable(TableName))
				{
					SqlQueryStatement select = query.GetQuery().GetSelect();
					if (select.GetCriteria() != null)
					{
						ItemList<string> values = new ItemList<string>();
						foreach (string column in SplitColumns.Get(TableName))
						{
							// Each split column starts with an empty values list.
							values = new ItemList<string>();
							ProviderHelper.CollectInValues(select.GetCriteria() as SqlExpression, values, column);
							if (values.Count() > 0)
							{
								ColumnLookup = ProviderHelper.GetColumnSetFromConnection(Connection, TableName);
								string criteria = BuildCriteria(select.GetCriteria(), "And");
								// With several split columns, only the one named by the last IN is
								// expanded, while a lone split column is expanded whenever it has
								// IN values; a later matching column replaces the earlier array.
								if (SplitColumns.Get(TableName).Length <= 1 || StringUtil.EqualsIgnoreCase(LeftColumnName, column))
								{
									queries = new SQLQuery[values.Count()];
									for (int index = 0; index < values.Count(); index++)
									{
										// Example, when the operator name is AND: WHERE id IN
										// ('x','y') AND b = 2 with split column id gives SELECT *
										// FROM t WHERE b = '2' And id='x', plus a second query for
										// y.
										queries[index] = new SQLQuery(SqlParser.Parse("SELECT * FROM " + TableName + " WHERE " + criteria + column + "='" + EscapeLiteral(values.ItemAt(index)) + "'"), 1);
									}
								}
							}
						}
					}
				}
			}
			return queries;
		}
		/// <summary>
		/// Flattens a condition tree into SQL text, with suffix appended after every comparison. IN
		/// comparisons record their left column name and add only the text after an AND that joins
		/// them.
		/// </summary>
		protected string BuildCriteria(SqlExpression expression, string suffix)
		{
			if (expression is SqlCondition)
			{
				SqlCondition condition = (SqlCondition)expression;
				// The right side is built first and becomes part of the left side's suffix, so the
				// text comes out left to right with each operator between its operands.
				string next = BuildCriteria(condition.GetLeft(), ProviderHelper.LogicOpName((SqlCondition)expression) + " " + BuildCriteria(condition.GetRight(), suffix));
				return next;
			}
			else if (expression is SqlCriteria)
			{
				SqlCriteria criteria = (SqlCriteria)expression;
				ComparisonType comparison = criteria.GetOperator();
				if (comparison != ComparisonType.IN)
				{
					SqlGeneralColumn column = null;
					SqlExpression value = null;
					// The column may be on either side, but a list on the other side, or no column
					// at all, adds no text.
					if ((criteria.GetLeft() is SqlGeneralColumn) && (!(criteria.GetRight() is SqlExpressionList)))
					{
						column = (SqlGeneralColumn)criteria.GetLeft();
						value = criteria.GetRight();
					}
					else if ((criteria.GetRight() is SqlGeneralColumn) && (!(criteria.GetLeft() is SqlExpressionList)))
					{
						column = (SqlGeneralColumn)criteria.GetRight();
						value = criteria.GetLeft();
					}
					if (column != null && value != null)
					{
						FilterCriterion criterion = new FilterCriterion();
						criterion.SetColumnName(column.GetColumnName());
						criterion.SetValue(value.Evaluate().GetValueAsString((string)null));
						criterion.SetTable(column.GetTable());
						criterion.SetComparison(comparison);
						Criteria.Add(criterion.GetColumnName().ToLower(), criterion);
						// A value of null, in any case, is written unquoted, and other values are
						// quoted with inner quotes doubled.
						return criterion.GetColumnName() + " " + criteria.GetOperatorAsString() + " " + ((StringUtil.EqualsIgnoreCase(criterion.GetValue(), "null")) ? criterion.GetValue() : ("\'" + EscapeLiteral(criterion.GetValue()) + "\'")) + " " + suffix + " ";
					}
				}
				else if (comparison == ComparisonType.IN)
				{
					LeftColumnName = criteria.GetResolvedLeftName();
					// The IN adds no text of its own, but when it is joined by AND, the conditions
					// that follow it, carried in the suffix after that operator, are kept.
					return suffix.StartsWith("And ", StringComparison.OrdinalIgnoreCase) ? suffix.Substring(4) : "";
				}
			}
			return "";
		}
		protected bool HasSplitTable(string name)
		{
			return SplitColumns.ContainsKey(name);
		}
		private static string EscapeLiteral(string value)
		{
			// Doubles single quotes, so O'Neil becomes O''Neil, and null stays null.
			return value == null ? null : value.Replace("'", "''");
		}
	}
}
