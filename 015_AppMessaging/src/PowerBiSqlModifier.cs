using System;
using EvdeFen.Sql;

namespace App.Messaging
{
	/// <summary>
	/// A SqlModifier is an object that walks the query tree (the SqlNode tree) along with all its children and allows you to modify parts of the query as needed. Simply override the methods for the type of objects you want to modify.
	/// </summary>
	internal class PowerBiSqlModifier : EvdeFen.Sql.SqlModifier
	{
		/// <summary>
		/// Connection object to the data provider.
		/// </summary>
		protected internal ConnectionBase Context;

		/// <summary>
		/// Sets the data connection.
		/// </summary>
		/// <param name="c">Connection object to the data provider.</param>
		public void SetContext(ConnectionBase c)
		{
			// Replaces any earlier connection; RewriteCriteria passes this value to every date
			// literal lookup, so a null here makes those lookups run without a connection.
			Context = c;
		}

		/// <summary>
		/// Called when the Modifier visits a SqlColumn.
		/// </summary>
		/// <param name="col">The SqlColumn being visited.</param>
		/// <returns>The result of <c>base.Visit</c> on the column, or on a renamed scalar function column.</returns>
		protected override EvdeFen.Sql.SqlColumn Visit(EvdeFen.Sql.SqlColumn col)
		{
			// Only formula columns that report themselves as scalar functions are renamed, and the
			// whole step is skipped when the AllowScalarFunctions option is false; the option
			// defaults to true when unset.
			if (DataAccessRegistry.AppConfig.GetConfigAsBoolean(EvdeFen.Sql.DbOptions.AllowScalarFunctions, true) && col is SqlFormulaColumn && ((SqlFormulaColumn)col).IsScalarFunction())
			{
				string colName = col.GetColumnName();
				string rename = "";
				SqlCollection<SqlExpression> parameters = ((SqlFormulaColumn)col).GetParameters();

				// Only names written in the "fn " escape form are candidates; a plain "UCASE"
				// without the prefix is left untouched.
				if (colName.StartsWith("fn "))
				{
					// Strips the four-character "fn " prefix, so "fn UCASE" leaves "UCASE" before
					// the renames below are checked.
					rename = StringHelper.Substring(colName, "fn ".Length, colName.Length);
					if (StringUtil.EqualsIgnoreCase("UCASE", rename))
					{
						rename = "UPPER";
					}
					if (StringUtil.EqualsIgnoreCase("LCASE", rename))
					{
						rename = "LOWER";
					}
					// The interval keyword in the first parameter is rewritten in place, so the
					// new column built below shares the changed parameter list.
					if (StringUtil.EqualsIgnoreCase("TIMESTAMPADD", rename))
					{
						rename = "DATEADD";
						ConvertIntervalParameter(parameters);
					}
					if (StringUtil.EqualsIgnoreCase("TIMESTAMPDIFF", rename))
					{
						rename = "DATEDIFF";
						ConvertIntervalParameter(parameters);
					}
				}

				// An empty rename means nothing matched, and the original column goes on to
				// base.Visit unchanged.
				if (!StringUtil.IsNullOrEmpty(rename))
				{
					// Alias and over clause are carried across so the renamed function keeps its
					// output name and window.
					col = new SqlFormulaColumn(rename, col.GetAlias(), parameters, ((SqlFormulaColumn)col).GetOverClause());
				}
			}
			return base.Visit(col);
		}

		/// <summary>
		/// Called when the Modifier visits a SqlConditionNode.
		/// </summary>
		/// <param name="node">The SqlConditionNode being visited.</param>
		/// <returns>The result of <c>base.Visit</c> on the node, or on the rewritten criteria.</returns>
		protected override EvdeFen.Sql.SqlConditionNode Visit(EvdeFen.Sql.SqlConditionNode node)
		{
			if (node is SqlCriteria)
			{
				// The analytics cast rewrite only runs when the connection has the
				// EnablePowerBICriteriaModifier property set; it runs before the date literal
				// rewrite so that rewrite sees the cast-free form.
				if (Context != null && Context.GetBoolProperty("EnablePowerBICriteriaModifier", false))
				{
					node = RewritePowerBiDateCriteria((SqlCriteria)node);
				}
				// The result of the first rewrite is cast back to SqlCriteria, which holds because
				// RewritePowerBiDateCriteria always returns a SqlCriteria.
				node = RewriteCriteria((SqlCriteria)node);
			}

			return base.Visit(node);
		}

		/// <summary>
		/// Handles date literals in a SqlCriteria example: CreatedDate &gt; 'TODAY'.
		/// </summary>
		/// <param name="critNode">The SqlCriteria being visited.</param>
		/// <returns><p>If no modification is needed in the SqlCriteria, </p><code>critNode</code><p> is returned</p><p>Otherwise a new SqlCondition or SqlCriteria comparing against the literal's date range is returned.</p></returns>
		protected internal virtual EvdeFen.Sql.SqlConditionNode RewriteCriteria(SqlCriteria critNode)
		{
			//handle literals like 'yesterday' and 'today'.
			ComparisonType op = critNode.GetOperator();

			SqlExpression left = critNode.GetLeft();
			SqlExpression right = critNode.GetRight();

			SqlExpression newleft = null;
			SqlExpression newright = null;
			bool leftWasLiteral = false, rightWasLiteral = false;

			SqlConditionNode n = null;

			// For "<" a literal on the left is replaced by its range end and a literal on the
			// right by its range start. For example, "TODAY < col" becomes "tomorrow 00:00 <=
			// col", and "col < TODAY" becomes "col < today 00:00".
			if (op == ComparisonType.SMALLER)
			{ //use lower range
				if (left is SqlFormulaColumn)
				{
					DateLiteralHandler lit = DateLiteralRegistry.FindHandler((SqlFormulaColumn)left, Context);
					if (lit != null)
					{
						newleft = lit.RangeEnd();
						leftWasLiteral = true;
					}
				}
				if (right is SqlFormulaColumn)
				{
					DateLiteralHandler lit = DateLiteralRegistry.FindHandler((SqlFormulaColumn)right, Context);
					if (lit != null)
					{
						newright = lit.RangeStart();
						rightWasLiteral = true;
					}
				}
				if (leftWasLiteral && !rightWasLiteral)
				{
					n = new SqlCriteria(newleft, ComparisonType.SMALLER_EQUAL, critNode.GetCustomOp(), right, critNode.GetEscape());
				}
				else if (!leftWasLiteral && rightWasLiteral)
				{
					n = new SqlCriteria(left, op, critNode.GetCustomOp(), newright, critNode.GetEscape());
				}
				else if (leftWasLiteral && rightWasLiteral)
				{
					n = new SqlCriteria(newleft, ComparisonType.SMALLER_EQUAL, critNode.GetCustomOp(), newright, critNode.GetEscape());
				}
			}
			else if (op == ComparisonType.BIGGER)
			{ //use upper range
				if (left is SqlFormulaColumn)
				{
					DateLiteralHandler lit = DateLiteralRegistry.FindHandler((SqlFormulaColumn)left, Context);
					if (lit != null)
					{
						newleft = lit.RangeStart();
						leftWasLiteral = true;
					}
				}
				if (right is SqlFormulaColumn)
				{
					DateLiteralHandler lit = DateLiteralRegistry.FindHandler((SqlFormulaColumn)right, Context);
					if (lit != null)
					{
						newright = lit.RangeEnd();
						rightWasLiteral = true;
					}
				}
				if (leftWasLiteral && !rightWasLiteral)
				{
					n = new SqlCriteria(newleft, op, critNode.GetCustomOp(), right, critNode.GetEscape());
				}
				else if (!leftWasLiteral && rightWasLiteral)
				{
					n = new SqlCriteria(left, ComparisonType.BIGGER_EQUAL, critNode.GetCustomOp(), newright, critNode.GetEscape());
				}
				else if (leftWasLiteral && rightWasLiteral)
				{
					n = new SqlCriteria(newleft, ComparisonType.BIGGER_EQUAL, critNode.GetCustomOp(), newright, critNode.GetEscape());
				}
			}
			else if (op == ComparisonType.EQUAL)
			{ //return range between lower and upper
				if (left is SqlFormulaColumn)
				{
					DateLiteralHandler lit = DateLiteralRegistry.FindHandler((SqlFormulaColumn)left, Context);
					if (lit != null)
					{
						newleft = lit.RangeStart();
						newright = lit.RangeEnd();
						leftWasLiteral = true;
					}
				}
				if (right is SqlFormulaColumn)
				{
					DateLiteralHandler lit = DateLiteralRegistry.FindHandler((SqlFormulaColumn)right, Context);
					if (lit != null)
					{
						newleft = lit.RangeStart();
						newright = lit.RangeEnd();
						rightWasLiteral = true;
					}
				}

				if (leftWasLiteral && !rightWasLiteral)
				{
					SqlCriteria upperbound = new SqlCriteria(right, ComparisonType.BIGGER_EQUAL, critNode.GetCustomOp(), newleft, critNode.GetEscape());
					SqlCriteria lowerbound = new SqlCriteria(right, ComparisonType.SMALLER, critNode.GetCustomOp(), newright, critNode.GetEscape());
					n = new SqlCondition(upperbound, SqlLogicalOperator.And, lowerbound);
				}
				else if (!leftWasLiteral && rightWasLiteral)
				{
					SqlCriteria upperbound = new SqlCriteria(left, ComparisonType.BIGGER_EQUAL, critNode.GetCustomOp(), newleft, critNode.GetEscape());
					SqlCriteria lowerbound = new SqlCriteria(left, ComparisonType.SMALLER, critNode.GetCustomOp(), newright, critNode.GetEscape());

					n = new SqlCondition(upperbound, SqlLogicalOperator.And, lowerbound);
				}
				else if (leftWasLiteral && rightWasLiteral)
				{
					// Comparing two date literals for equality is not supported.
					throw new Exception(ErrorFactory2.Format("Equals is not supported in date literals.", System.Array.Empty<object>()));
				}
			}

			// Operators other than <, > and =, and criteria without a recognised literal, return
			// the original node unchanged.
			if (n != null)
			{
				return n;
			}
			return critNode;
		}

		/// <summary>
		/// Creates a new instance of the same type as the given SqlModifier.
		/// </summary>
		/// <param name="m">SqlModifier whose type is used.</param>
		/// <returns>A new SqlModifier of the same type, or null.</returns>
		public static PowerBiSqlModifier CreateFresh(PowerBiSqlModifier m)
		{
			if (m == null)
			{
				return null;
			}

			// Activator needs a public parameterless constructor on the runtime type. The new
			// instance starts with no Context, so callers must call SetContext again.
			return (PowerBiSqlModifier)Activator.CreateInstance(m.GetType());
		}

		/// <summary>
		/// Handles date literals for power bi datasets in a SqlCriteria example: CAST(PBI_ORDERS.[ORDERDATEonly50f39313] AS DATETIME) = TIMESTAMP '1900-01-31 00:00:00'.
		/// </summary>
		/// <param name="critNode">The SqlCriteria being visited.</param>
		/// <returns><p>If no modification is needed in the SqlCriteria, </p><code>critNode</code><p> is returned</p><p>Otherwise a new SqlCriteria with the cast removed is returned.</p></returns>
		private static SqlCriteria RewritePowerBiDateCriteria(SqlCriteria critNode)
		{
			SqlExpression left = critNode.GetLeft();
			SqlExpression right = critNode.GetRight();

			if (left is SqlFormulaColumn && StringUtil.EqualsIgnoreCase("CAST", ((SqlFormulaColumn)left).GetColumnName()))
			{
				if (right is SqlValueExpression || right is SqlExpressionList)
				{
					SqlFormulaColumn lform = (SqlFormulaColumn)left;
					// Only a CAST with at least two parameters whose resolved signature starts
					// with 6 is unwrapped; its first parameter, the casted column, replaces the
					// left side.
					if (lform.GetParameters().Size() >= 2 && CastFunction.ResolveSignature(lform)[0] == 6)
					{
						left = lform.GetParameters().Get(0);
						// A value on the 1899-12-30 base date is treated as a time of day.
						// Substring(11) drops the "yyyy-MM-dd " prefix, so "1899-12-30 14:30:00"
						// becomes CAST('14:30:00' AS TIME).
						if (right is SqlValueExpression && ((SqlValueExpression)right).GetParameterValueAsString().StartsWith("1899-12-30 "))
						{
							SqlCollection<SqlExpression> rhparams = new SqlCollection<SqlExpression>();
							rhparams.Add((SqlExpression)new SqlValueExpression(SqlValueType.STRING, ((SqlValueExpression)right).GetParameterValueAsString().Substring(11)));
							rhparams.Add((SqlExpression)new SqlValueExpression(SqlValueType.STRING, "TIME"));
							right = new SqlFormulaColumn("CAST", rhparams);
						}
						else if (right is SqlExpressionList)
						{
							// In a list, every item must be on the 1899-12-30 base date; a single
							// other item abandons the whole rewrite and leaves the original
							// criteria.
							SqlExpressionList rhl = (SqlExpressionList)right;
							SqlExpression[] sqlexprlist = new SqlExpression[rhl.GetExprList().Length];
							for (int i = 0; i < rhl.GetExprList().Length; i++)
							{
								SqlExpression exp = rhl.GetExprList()[i];
								if (exp is SqlValueExpression && ((SqlValueExpression)exp).GetParameterValueAsString().StartsWith("1899-12-30 "))
								{
									SqlCollection<SqlExpression> rhparams = new SqlCollection<SqlExpression>();
									rhparams.Add((SqlExpression)new SqlValueExpression(SqlValueType.STRING, ((SqlValueExpression)exp).GetParameterValueAsString().Substring(11)));
									rhparams.Add((SqlExpression)new SqlValueExpression(SqlValueType.STRING, "TIME"));
									sqlexprlist[i] = new SqlFormulaColumn("CAST", rhparams);
								}
								else
								{
									return critNode;
								}
							}
							right = new SqlExpressionList(sqlexprlist);
						}
						else
						{
							// A single value that is not on the base date is also left alone, so
							// the cast is removed only when the right side can be turned into a
							// time.
							return critNode;
						}
						critNode = new SqlCriteria(left, critNode.GetOperator(), critNode.GetCustomOp(), right, critNode.GetEscape());
					}
				}
			}
			return critNode;
		}

		/// <summary>
		/// Modify parameters if needed.
		/// </summary>
		/// <param name="parameters">The parameters list.</param>
		private void ConvertIntervalParameter(SqlCollection<SqlExpression> parameters)
		{
			// Only a bare column-style keyword in the first position is mapped; a quoted or
			// computed first parameter is left as is.
			if (parameters != null && parameters.Size() > 0 && parameters.Get(0) is SqlGeneralColumn)
			{
				string intervalType = ((SqlGeneralColumn)parameters.Get(0)).GetColumnName();
				string newIntervalType = "";
				if (StringUtil.EqualsIgnoreCase(intervalType, "SQL_TSI_FRAC_SECOND"))
				{
					newIntervalType = "millisecond";
				}
				else if (StringUtil.EqualsIgnoreCase(intervalType, "SQL_TSI_SECOND"))
				{
					newIntervalType = "second";
				}
				else if (StringUtil.EqualsIgnoreCase(intervalType, "SQL_TSI_MINUTE"))
				{
					newIntervalType = "minute";
				}
				else if (StringUtil.EqualsIgnoreCase(intervalType, "SQL_TSI_HOUR"))
				{
					newIntervalType = "hour";
				}
				else if (StringUtil.EqualsIgnoreCase(intervalType, "SQL_TSI_DAY"))
				{
					newIntervalType = "day";
				}
				else if (StringUtil.EqualsIgnoreCase(intervalType, "SQL_TSI_WEEK"))
				{
					newIntervalType = "week";
				}
				else if (StringUtil.EqualsIgnoreCase(intervalType, "SQL_TSI_MONTH"))
				{
					newIntervalType = "month";
				}
				else if (StringUtil.EqualsIgnoreCase(intervalType, "SQL_TSI_QUARTER"))
				{
					newIntervalType = "quarter";
				}
				else if (StringUtil.EqualsIgnoreCase(intervalType, "SQL_TSI_YEAR"))
				{
					newIntervalType = "year";
				}

				if (!StringUtil.IsNullOrEmpty(newIntervalType))
				{
					// The keyword is replaced by a string literal, such as SQL_TSI_DAY becoming
					// 'day', in the caller's shared list.
					parameters.Set(0, new SqlValueExpression(SqlValueType.STRING, newIntervalType));
				}
			}
		}
	}
}
