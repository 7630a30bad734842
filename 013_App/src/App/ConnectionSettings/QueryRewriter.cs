/*
 * Splits a SELECT on a configured table into one query per value of a required column, and each
 * split query keeps the rest of the WHERE clause as text. Rewrite returns null when
 * connection.Dk() is true and otherwise hands the query to RewriteQuery, which acts only when the
 * lowercased table name is a key of the static requiredColumnsByTable. BuildConditionText turns
 * the criteria into text. It drops IN conditions, records their column in inColumnName, and
 * gathers the other comparisons into columnFilters. RewriteQuery then appends column='value' for
 * each value found.
 */
using EvdeFen.Sql;
using System;
using System.Linq;

namespace App.ConnectionSettings
{
	internal class QueryRewriter : QueryRewriterBase
	{
		/// <summary>
		/// Static, so shared by every instance; keys are lowercased table names and values the
		/// columns whose values split a query.
		/// </summary>
		protected static KeyValueMap<string, string[]> requiredColumnsByTable = new KeyValueMap<string, string[]>();

		protected IDataConnection dataConnection;

		protected string currentTableName;

		/// <summary>
		/// Set whenever an IN condition is met, and keeps its last value between calls on the same
		/// instance.
		/// </summary>
		protected string inColumnName = "";

		protected TableDescriptor tableInfo;

		protected KeyValueMap<string, QueryFilterCondition> columnFilters = new KeyValueMap<string, QueryFilterCondition>();

		public virtual void BeforeRewrite()
		{
		}
		public SQLQuery[] Rewrite(DataConnectionBase connection, SQLQuery query)
		{
			SQLQuery[] result;
			// A null result, from here or from RewriteQuery, means no split queries were built.
			if (!connection.Dk())
			{
				this.dataConnection = connection;
				SQLQuery[] array = this.RewriteQuery(query);
				result = array;
			}
			else
			{
				result = null;
			}
			return result;
		}

		protected virtual SQLQuery[] RewriteQuery(SQLQuery query)
		{
			SQLQuery[] array = null;
			if (query.GetQuery().GetStatementType() == StatementType.SELECT)
			{
				// The text is discarded; the call runs so that columnFilters and inColumnName are
				// filled before BeforeRewrite.
				this.BuildConditionText(query.GetQuery().GetStatement().GetCriteria(), "And");
				this.BeforeRewrite();
				SqlParser sqlParser = query.GetQuery();
				this.currentTableName = sqlParser.GetStatement().GetTableName().ToLower();
				if (this.IsRewritable(this.currentTableName))
				{
					SqlQueryStatement select = query.GetQuery().GetSelect();
					if (select.GetCriteria() != null)
					{
						ItemList<string> values = new ItemList<string>();
						string[] requiredColumns = QueryRewriter.requiredColumnsByTable.j(this.currentTableName);
						for (int i = 0; i < requiredColumns.Length; i++)
						{
							string columnName = requiredColumns[i];
							// A fresh list for each column, handed to SqlHelper.k; the split goes
							// on only when it comes back non-empty.
							values = new ItemList<string>();
							SqlHelper.k(select.GetCriteria(), values, columnName);
							if (values.T() > 0)
							{
								this.tableInfo = SqlHelper.S(this.dataConnection, this.currentTableName);
								string conditionText = this.BuildConditionText(select.GetCriteria(), "And");
								// With one required column any values split the query; with
								// several, only a column for which StringHelper.tH(inColumnName,
								// columnName) holds does. A later qualifying column replaces
								// array.
								if (QueryRewriter.requiredColumnsByTable.j(this.currentTableName).Length <= 1 || StringHelper.tH(this.inColumnName, columnName))
								{
									// Values 5 and 7 on table orders, column id and condition text
									// "x = 'a' And " give two queries ending in "WHERE x = 'a' And
									// id='5'" and "...id='7'".
									array = new SQLQuery[values.T()];
									for (int j = 0; j < values.T(); j++)
									{
										array[j] = new SQLQuery(SqlParser.Parse(string.Concat(new string[]
										{
											"SELECT * FROM ",
											this.currentTableName,
											" WHERE ",
											conditionText,
											columnName,
											"='",
											EscapeLiteral(values.bW(j)),
											"'"
										})), 1);
									}
								}
							}
						}
					}
				}
			}
			return array;
		}

		protected string BuildConditionText(SqlExpression expression, string suffix)
		{
			string result;
			if (expression is SqlCondition)
			{
				SqlCondition sqlCondition = (SqlCondition)expression;
				// The right subtree is built first with the caller's suffix and then prefixed by
				// SqlHelper.kT of this node, and that whole text becomes the left subtree's
				// suffix, so the output reads left to right.
				result = this.BuildConditionText(sqlCondition.GetLeft(), SqlHelper.kT(sqlCondition) + " " + this.BuildConditionText(sqlCondition.GetRight(), suffix));
			}
			else if (expression is SqlCriteria)
			{
				SqlCriteria sqlCriteria = (SqlCriteria)expression;
				ComparisonType oper = sqlCriteria.GetOperator();
				if (oper != EvdeFen.Sql.ComparisonType.IN)
				{
					SqlGeneralColumn sqlGeneralColumn = null;
					SqlExpression sqlExpression = null;
					if (sqlCriteria.GetLeft() is SqlGeneralColumn && !(sqlCriteria.GetRight() is SqlExpressionList))
					{
						sqlGeneralColumn = (SqlGeneralColumn)sqlCriteria.GetLeft();
						sqlExpression = sqlCriteria.GetRight();
					}
					else if (sqlCriteria.GetRight() is SqlGeneralColumn && !(sqlCriteria.GetLeft() is SqlExpressionList))
					{
						sqlGeneralColumn = (SqlGeneralColumn)sqlCriteria.GetRight();
						sqlExpression = sqlCriteria.GetLeft();
					}
					if (sqlGeneralColumn != null && sqlExpression != null)
					{
						QueryFilterCondition value = new QueryFilterCondition();
						value.SetFieldName(sqlGeneralColumn.GetColumnName());
						value.SetFieldValue(sqlExpression.Evaluate().GetValueAsString(null));
						value.SetSqlTable(sqlGeneralColumn.GetTable());
						value.SetComparison(oper);
						this.columnFilters.p(value.GetFieldName().ToLower(), value);
						// Column x, operator = and value a with suffix "And" give "x = 'a' And ".
						// An evaluated value that StringHelper.tH pairs with "null" is written
						// unquoted.
						result = string.Concat(new string[]
						{
							value.GetFieldName(),
							" ",
							sqlCriteria.GetOperatorAsString(),
							" ",
							StringHelper.tH(value.GetFieldValue(), "null") ? value.GetFieldValue() : ("'" + EscapeLiteral(value.GetFieldValue()) + "'"),
							" ",
							suffix,
							" "
						});
					}
					else
					{
						result = "";
					}
				}
				else
				{
					// IN conditions are dropped from the text and their column is recorded; the
					// conditions after an AND that joins them are kept.
					if (oper == EvdeFen.Sql.ComparisonType.IN)
					{
						this.inColumnName = sqlCriteria.GetResolvedLeftName();
					}
					// Suffix "And y = 'b' And " yields "y = 'b' And "; a suffix without that
					// prefix yields an empty string and drops what followed.
					result = suffix.StartsWith("And ", StringComparison.OrdinalIgnoreCase) ? suffix.Substring(4) : "";
				}
			}
			else
			{
				result = "";
			}
			return result;
		}

		protected bool IsRewritable(string tableName)
		{
			bool rewritable = QueryRewriter.requiredColumnsByTable.ContainsKey(tableName);
			return rewritable;
		}

		protected static string EscapeLiteral(string value)
		{
			// A null value passes through as null; otherwise each single quote is doubled.
			return value == null ? null : value.Replace("'", "''");
		}
	}
}
