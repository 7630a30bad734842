/*
 * Turns a parsed SQL statement into text pieces: select columns, criteria, order and group lists,
 * limit and offset, parameter lists, join and table names, and SQL for the select nested in
 * insert, upsert, update and delete statements. Each method tests the statement's runtime type and
 * falls back to empty text, "*", "false" or null when the statement does not apply. Full SQL goes
 * through BuildSql, which picks a builder from the configured dialect. The class holds no state
 * between calls.
 */
using System;
using EvdeFen.Sql;

namespace App.Messaging
{
	internal class SqlTextBuilder
	{
		public const string TableLabel = "Table";

		public const string JoinTableLabel = "JoinTable";

		public const string TempSelectTableLabel = "TempSelectTable";

		public const string QueryLabel = "Query";

		public const string InsertSelectLabel = "InsertSelect";

		public const string UpsertSelectLabel = "UpsertSelect";

		public const string UpdateSelectLabel = "UpdateSelect";

		public const string DeleteSelectLabel = "DeleteSelect";

		public const string AliasedQueryLabel = "AliasedQuery";

		public const string MsQueryLabel = "MSQuery";

		public const string CriteriaLabel = "Criteria";

		public const string CriteriaAltLabel = "Criteriaq";

		public const string CriteriaTempDbLabel = "CriteriaTempDB";

		public const string OrderByLabel = "OrderBy";

		public const string OrderByAltLabel = "OrderByq";

		public const string GroupByLabel = "GroupBy";

		public const string GroupByAltLabel = "GroupByq";

		public const string LimitLabel = "Limit";

		public const string OffsetLabel = "Offset";

		public const string SelectColumnsLabel = "SelectColumns";

		public const string ParameterNamesLabel = "ParameterNames";

		public const string ParameterValuesLabel = "ParameterValues";

		public const string ParameterDataTypesLabel = "ParameterDataTypes";

		public const string IsJoinLabel = "IsJoin";

		public const string IsSchemaOnlyLabel = "IsSchemaOnly";

		public const string NullUpdatesLabel = "NullUpdates";

		public const string BulkOperationColumnsLabel = "BulkOperationColumns";

		public const string TempTableColumnsLabel = "TempTableColumns";

		/// <summary>
		/// Returns SQL for the select embedded in an insert, or null for other statements or an
		/// insert without one; the next three methods do the same for upsert, update and delete.
		/// </summary>
		public string GetInsertSelectSql(SqlStatement statement)
		{
			if (statement is SqlInsertStatement && ((SqlInsertStatement)(object)statement).GetSelect() != null)
			{
				return BuildSql(((SqlInsertStatement)(object)statement).GetSelect());
			}
			return null;
		}

		public string GetUpsertSelectSql(SqlStatement statement)
		{
			if (statement is SqlUpsertStatement && ((SqlUpsertStatement)(object)statement).GetSelect() != null)
			{
				return BuildSql(((SqlUpsertStatement)(object)statement).GetSelect());
			}
			return null;
		}

		public string GetUpdateSelectSql(SqlStatement statement)
		{
			if (statement is SqlUpdateStatement && ((SqlUpdateStatement)(object)statement).GetSelect() != null)
			{
				return BuildSql(((SqlUpdateStatement)(object)statement).GetSelect());
			}
			return null;
		}

		public string GetDeleteSelectSql(SqlStatement statement)
		{
			if (statement is SqlDeleteStatement && ((SqlDeleteStatement)(object)statement).GetSelect() != null)
			{
				return BuildSql(((SqlDeleteStatement)(object)statement).GetSelect());
			}
			return null;
		}

		/// <summary>
		/// The name comes from the embedded select, not from the statement's own target, and stays
		/// empty when no branch matches.
		/// </summary>
		public string GetStatementTableName(SqlStatement statement)
		{
			string tableName = "";
			if (statement is SqlInsertStatement && ((SqlInsertStatement)(object)statement).GetSelect() != null)
			{
				tableName = ((SqlInsertStatement)(object)statement).GetSelect().GetTableName();
			}
			else if (statement is SqlDeleteStatement && ((SqlDeleteStatement)(object)statement).GetSelect() != null)
			{
				tableName = ((SqlDeleteStatement)(object)statement).GetSelect().GetTableName();
			}
			else if (statement is SqlUpdateStatement && ((SqlUpdateStatement)(object)statement).GetSelect() != null)
			{
				tableName = ((SqlUpdateStatement)(object)statement).GetSelect().GetTableName();
			}
			else if (statement is SqlUpsertStatement && ((SqlUpsertStatement)(object)statement).GetSelect() != null)
			{
				tableName = ((SqlUpsertStatement)(object)statement).GetSelect().GetTableName();
			}
			return tableName;
		}

		/// <summary>
		/// Errors while building surface as MirorelException from BuildSql.
		/// </summary>
		public string GetStatementSql(SqlStatement statement)
		{
			return BuildSql(statement);
		}

		/// <summary>
		/// Constant columns are dropped and plain columns appear once each by name. A formula is
		/// written as a call only when the registry marks it server-side for this table; otherwise
		/// only the columns it reads are listed. An empty result becomes "*", so non-selects and
		/// selects of only constants ask for all columns.
		/// </summary>
		public string BuildSelectColumns(FunctionRegistry2 registry, SqlStatement statement)
		{
			TextBuilder builder = new TextBuilder();
			if (statement is SqlSelectStatement && statement.GetColumns() != null)
			{
				// Names already written, shared with AppendFormulaColumns so that a column read by
				// a formula and also selected directly appears once.
				ObjectList2 addedColumns = new ObjectList2();
				foreach (SqlColumn column in statement.GetColumns())
				{
					if (column is SqlConstantColumn)
					{
						continue;
					}
					if (column is SqlFormulaColumn)
					{
						SqlFormulaColumn formula = (SqlFormulaColumn)(object)column;
						if (registry.IsServerSideFunction(statement.GetTableName(), formula))
						{
							AppendServerSideFunction(formula, builder);
						}
						else
						{
							// Example: SELECT a, LEN(a), b with a LEN that is not server-side
							// gives "a,b", because a is already recorded when the formula is
							// expanded.
							AppendFormulaColumns((SqlFormulaColumn)(object)column, builder, addedColumns);
						}
					}
					else if (!addedColumns.Contains((object)column.GetColumnName()))
					{
						addedColumns.Add((object)column.GetColumnName());
						if (builder.Length > 0)
						{
							builder.Append(",");
						}
						builder.Append(column.GetColumnName());
					}
				}
			}
			if (builder.Length == 0)
			{
				builder.Append("*");
			}
			return builder.ToString();
		}

		/// <summary>
		/// AppendCriteria always opens with "(" and closes with ")"; text longer than two
		/// characters is cut by StringHelper.Substring from index 1 with Length - 1 as the end
		/// argument, which targets that outer pair.
		/// </summary>
		public string BuildCriteriaText(SqlStatement statement, ColumnInfoCollection columns, bool bracketNames)
		{
			TextBuilder builder = new TextBuilder();
			if (statement is SqlSelectStatement && statement.GetCriteria() != null)
			{
				AppendCriteria(statement.GetCriteria(), builder, columns, statement.GetColumns(), bracketNames);
			}
			string text = builder.ToString();
			if (text.Length > 2)
			{
				text = StringHelper.Substring(text, 1, text.Length - 1);
			}
			return text;
		}

		/// <summary>
		/// Specs are joined with ", ", and each is followed by ASC when GetOrder() is 0 and DESC
		/// for any other value. With bracketNames, for example, the output is "[Name] DESC, [Id]
		/// ASC". Non-query statements or a missing order list give empty text.
		/// </summary>
		public string BuildOrderByText(SqlStatement statement, bool bracketNames)
		{
			TextBuilder builder = new TextBuilder();
			if (statement is SqlQueryStatement)
			{
				SqlQueryStatement query = (SqlQueryStatement)(object)statement;
				if (query.GetOrderBy() != null)
				{
					SqlCollection<SqlOrderSpec> orderBy = query.GetOrderBy();
					int index = 0;
					foreach (SqlOrderSpec spec in orderBy)
					{
						if (index++ != 0)
						{
							builder.Append(", ");
						}
						if (bracketNames)
						{
							builder.Append("[" + spec.GetResolvedColumnName() + "]");
						}
						else
						{
							builder.Append(spec.GetResolvedColumnName());
						}
						builder.Append(" " + ((spec.GetOrder() != 0) ? "DESC" : "ASC"));
					}
				}
			}
			return builder.ToString();
		}

		/// <summary>
		/// Only group-by entries that are columns are listed; other expressions are skipped without
		/// a separator, because index advances only on columns.
		/// </summary>
		public string BuildGroupByText(SqlStatement statement, bool bracketNames)
		{
			TextBuilder builder = new TextBuilder();
			if (statement is SqlSelectStatement)
			{
				SqlSelectStatement select = (SqlSelectStatement)(object)statement;
				if (select.GetGroupBy() != null)
				{
					SqlCollection<SqlExpression> groupBy = select.GetGroupBy();
					int index = 0;
					foreach (SqlExpression expression in groupBy)
					{
						if (expression is SqlColumn)
						{
							if (index++ != 0)
							{
								builder.Append(", ");
							}
							if (bracketNames)
							{
								builder.Append("[" + ((SqlColumn)(object)expression).GetColumnName() + "]");
							}
							else
							{
								builder.Append(((SqlColumn)(object)expression).GetColumnName());
							}
						}
					}
				}
			}
			return builder.ToString();
		}

		/// <summary>
		/// Text is produced only for a statement that is both a query and a select; a negative
		/// limit gives empty text, while 0 gives "0".
		/// </summary>
		public string GetLimitText(SqlStatement statement)
		{
			string text = "";
			if (statement is SqlQueryStatement && statement is SqlSelectStatement && ((SqlQueryStatement)(object)statement).GetLimit() >= 0)
			{
				text = string.Concat((object)((SqlQueryStatement)(object)statement).GetLimit());
			}
			return text;
		}

		/// <summary>
		/// Same rule as GetLimitText, applied to the offset.
		/// </summary>
		public string GetOffsetText(SqlStatement statement)
		{
			string text = "";
			if (statement is SqlQueryStatement && statement is SqlSelectStatement && ((SqlQueryStatement)(object)statement).GetOffset() >= 0)
			{
				text = string.Concat((object)((SqlQueryStatement)(object)statement).GetOffset());
			}
			return text;
		}

		/// <summary>
		/// Names are comma-joined in collection order, and a null collection gives empty text;
		/// GetParameterDataTypes follows the same pattern with type names mapped from each
		/// parameter's data type code.
		/// </summary>
		public string GetParameterNames(QueryParameterCollection parameters)
		{
			string names = "";
			if (parameters == null)
			{
				return names;
			}
			for (int index = 0; index < parameters.Size(); index++)
			{
				if (index > 0)
				{
					names += ",";
				}
				QueryParameter parameter = parameters.Get(index);
				names = names + parameter.GetName() + "";
			}
			return names;
		}

		/// <summary>
		/// Values are first gathered into an array and then joined with StringUtil.Join, unlike the
		/// direct concatenation used for names and types.
		/// </summary>
		public string GetParameterValues(QueryParameterCollection parameters)
		{
			string result = "";
			if (parameters == null)
			{
				return result;
			}
			int count = parameters.Size();
			string[] values = new string[count];
			for (int index = 0; index < count; index++)
			{
				QueryParameter parameter = parameters.Get(index);
				values[index] = parameter.GetValueAsString();
			}
			result = StringUtil.Join(",", values, true);
			return result;
		}

		public string GetParameterDataTypes(QueryParameterCollection parameters)
		{
			string types = "";
			if (parameters == null)
			{
				return types;
			}
			for (int index = 0; index < parameters.Size(); index++)
			{
				if (index > 0)
				{
					types += ",";
				}
				QueryParameter parameter = parameters.Get(index);
				types += SqlMetadataHelper.MapCodeToTypeName(parameter.GetDataType());
			}
			return types;
		}

		/// <summary>
		/// Only these six statement kinds report a table name; any other kind gives empty text.
		/// </summary>
		public string GetTableNameOrEmpty(SqlStatement statement)
		{
			if (statement is SqlSelectStatement || statement is SqlInsertStatement || statement is SqlUpsertStatement || statement is SqlDeleteStatement || statement is SqlUpdateStatement || statement is SqlGetDeletedStatement)
			{
				return statement.GetTableName();
			}
			return "";
		}

		/// <summary>
		/// Returns the text "true" or "false" rather than a bool; a null or empty join list counts
		/// as no joins.
		/// </summary>
		public string HasJoins(SqlStatement statement)
		{
			string result = "false";
			if (statement is SqlSelectStatement && ((SqlSelectStatement)(object)statement).GetJoins() != null && ((SqlSelectStatement)(object)statement).GetJoins().Size() > 0)
			{
				result = "true";
			}
			return result;
		}

		/// <summary>
		/// With no joins this returns the text "false", not empty text, matching HasJoins;
		/// otherwise the join table names are comma-joined in order.
		/// </summary>
		public string GetJoinTableNames(SqlStatement statement)
		{
			string names = "false";
			if (statement is SqlSelectStatement && ((SqlSelectStatement)(object)statement).GetJoins() != null && ((SqlSelectStatement)(object)statement).GetJoins().Size() > 0)
			{
				names = "";
				foreach (SqlJoin join in ((SqlSelectStatement)(object)statement).GetJoins())
				{
					if (names.Length > 0)
					{
						names += ",";
					}
					names += join.GetTableName();
				}
			}
			return names;
		}

		/// <summary>
		/// Lists update columns set to null, either directly or through a parameter whose value is
		/// null or missing; other statement kinds give empty text.
		/// </summary>
		public string GetNullUpdateColumns(SqlStatement statement)
		{
			TextBuilder builder = new TextBuilder(200);
			if (statement is SqlUpdateStatement)
			{
				foreach (SqlColumn column in ((SqlUpdateStatement)(object)statement).GetColumns())
				{
					bool isNull = false;
					if (column.IsValueNull())
					{
						isNull = true;
					}
					else if (column.IsValueParameter())
					{
						SqlValueExpression valueExpr = (SqlValueExpression)(object)column.GetValueExpr();
						if (valueExpr == null || valueExpr.GetParameterValue() == null)
						{
							isNull = true;
						}
					}
					if (isNull)
					{
						if (builder.Length > 0)
						{
							builder.Append(",");
						}
						builder.Append(column.GetColumnName());
					}
				}
			}
			return builder.ToString();
		}

		/// <summary>
		/// Evaluates each update column's value and keeps those whose string form is empty. Each
		/// name is written with a trailing comma, and the last comma is cut off at the end, so
		/// columns a and b give "a,b".
		/// </summary>
		public string GetEmptyStringUpdateColumns(SqlStatement statement)
		{
			TextBuilder builder = new TextBuilder(256);
			if (statement is SqlUpdateStatement)
			{
				foreach (SqlColumn column in ((SqlUpdateStatement)(object)statement).GetColumns())
				{
					if (column.GetValueExpr() != null)
					{
						SqlValue value = column.GetValueExpr().Evaluate();
						if (value != null && "".Equals(value.GetValueAsString("")))
						{
							builder.Append(column.GetColumnName()).Append(",");
						}
					}
				}
			}
			if (builder.Length <= 0)
			{
				return "";
			}
			return StringHelper.Substring(builder, 0, builder.Length - 1);
		}

		/// <summary>
		/// Gives bracketed target names such as [Id],[Name]. For insert, update and upsert the
		/// names come from the statement itself, but for delete they come from its embedded select.
		/// Every case needs an embedded select, otherwise the result is empty text.
		/// </summary>
		public string GetInsertColumnList(SqlStatement statement)
		{
			SqlCollection<string> columnNames = null;
			if (statement is SqlInsertStatement && ((SqlInsertStatement)(object)statement).GetSelect() != null)
			{
				columnNames = ((SqlInsertStatement)(object)statement).GetColumnNames();
			}
			else if (statement is SqlUpdateStatement && ((SqlUpdateStatement)(object)statement).GetSelect() != null)
			{
				columnNames = ((SqlUpdateStatement)(object)statement).GetColumnNames();
			}
			else if (statement is SqlUpsertStatement && ((SqlUpsertStatement)(object)statement).GetSelect() != null)
			{
				columnNames = ((SqlUpsertStatement)(object)statement).GetColumnNames();
			}
			else if (statement is SqlDeleteStatement && ((SqlDeleteStatement)(object)statement).GetSelect() != null)
			{
				columnNames = ((SqlDeleteStatement)(object)statement).GetSelect().GetColumnNames();
			}
			if (columnNames != null)
			{
				TextBuilder builder = new TextBuilder();
				foreach (string name in columnNames)
				{
					if (builder.Length > 0)
					{
						builder.Append(",");
					}
					builder.Append("[" + name + "]");
				}
				return builder.ToString();
			}
			return "";
		}

		/// <summary>
		/// Same bracketed format as GetInsertColumnList, but the names always come from the
		/// embedded select.
		/// </summary>
		public string GetSelectColumnList(SqlStatement statement)
		{
			SqlCollection<string> columnNames = null;
			if (statement is SqlInsertStatement && ((SqlInsertStatement)(object)statement).GetSelect() != null)
			{
				columnNames = ((SqlInsertStatement)(object)statement).GetSelect().GetColumnNames();
			}
			else if (statement is SqlUpdateStatement && ((SqlUpdateStatement)(object)statement).GetSelect() != null)
			{
				columnNames = ((SqlUpdateStatement)(object)statement).GetSelect().GetColumnNames();
			}
			else if (statement is SqlUpsertStatement && ((SqlUpsertStatement)(object)statement).GetSelect() != null)
			{
				columnNames = ((SqlUpsertStatement)(object)statement).GetSelect().GetColumnNames();
			}
			else if (statement is SqlDeleteStatement && ((SqlDeleteStatement)(object)statement).GetSelect() != null)
			{
				columnNames = ((SqlDeleteStatement)(object)statement).GetSelect().GetColumnNames();
			}
			if (columnNames != null)
			{
				TextBuilder builder = new TextBuilder();
				foreach (string name in columnNames)
				{
					if (builder.Length > 0)
					{
						builder.Append(",");
					}
					builder.Append("[" + name + "]");
				}
				return builder.ToString();
			}
			return "";
		}

		/// <summary>
		/// Walks the formula's parameters depth-first and adds each plain column not yet in
		/// addedColumns; nested formulas are descended into, and parameters that are not columns
		/// are ignored.
		/// </summary>
		private void AppendFormulaColumns(SqlFormulaColumn formula, TextBuilder builder, ObjectList2 addedColumns)
		{
			foreach (SqlExpression parameter in formula.GetParameters())
			{
				if (parameter is SqlColumn)
				{
					SqlColumn column = (SqlColumn)(object)parameter;
					if (column is SqlFormulaColumn)
					{
						AppendFormulaColumns((SqlFormulaColumn)(object)column, builder, addedColumns);
					}
					else if (!addedColumns.Contains((object)column.GetColumnName()))
					{
						addedColumns.Add((object)column.GetColumnName());
						if (builder.Length > 0)
						{
							builder.Append(",");
						}
						builder.Append(column.GetColumnName());
					}
				}
			}
		}

		/// <summary>
		/// Writes the formula as name(arg,...) using only its column parameters; these columns are
		/// not recorded in addedColumns. A nested formula is rendered into a fresh builder, so the
		/// leading comma that this method adds to a non-empty builder is not doubled. For example,
		/// LEN(TRIM(a)) comes out as LEN(TRIM(a)).
		/// </summary>
		private void AppendServerSideFunction(SqlFormulaColumn formula, TextBuilder builder)
		{
			if (builder.Length > 0)
			{
				builder.Append(",");
			}
			bool first = true;
			builder.Append(formula.GetColumnName() + "(");
			foreach (SqlExpression parameter in formula.GetParameters())
			{
				if (parameter is SqlColumn)
				{
					SqlColumn column = (SqlColumn)(object)parameter;
					if (!first)
					{
						builder.Append(",");
					}
					else
					{
						first = false;
					}
					if (column is SqlFormulaColumn)
					{
						TextBuilder nested = new TextBuilder();
						AppendServerSideFunction((SqlFormulaColumn)(object)column, nested);
						builder.Append(nested);
						continue;
					}
					builder.Append(column.GetColumnName());
				}
			}
			builder.Append(")");
		}

		/// <summary>
		/// Renders the tree recursively: a condition becomes (left AND right) or (left OR right),
		/// and any other expression is cast to a single comparison, (column OP value).
		/// </summary>
		private void AppendCriteria(SqlExpression expression, TextBuilder builder, ColumnInfoCollection columns, SqlCollection<SqlColumn> selectColumns, bool bracketNames)
		{
			if (expression is SqlCondition)
			{
				SqlCondition condition = (SqlCondition)(object)expression;
				builder.Append("(");
				AppendCriteria(condition.GetLeft(), builder, columns, selectColumns, bracketNames);
				builder.Append(" ");
				switch (condition.GetLogicOp())
				{
				case SqlLogicalOperator.And:
					builder.Append("AND ");
					break;
				case SqlLogicalOperator.Or:
					builder.Append("OR ");
					break;
				}
				AppendCriteria(condition.GetRight(), builder, columns, selectColumns, bracketNames);
				builder.Append(")");
				return;
			}
			SqlCriteria criteria = (SqlCriteria)(object)expression;
			string columnName = criteria.GetResolvedLeftName();
			// A left name that matches the alias of a non-formula select column is replaced by
			// that column's real name; the loop does not stop, so the last match wins.
			foreach (SqlColumn column in selectColumns)
			{
				if (!(column is SqlFormulaColumn) && column.GetAlias().Equals(columnName))
				{
					columnName = column.GetColumnName();
				}
			}
			builder.Append("(");
			if (bracketNames)
			{
				builder.Append("[" + columnName + "]");
			}
			else
			{
				builder.Append(columnName);
			}
			builder.Append(" ").Append(criteria.GetOperatorAsString().ToUpper()).Append(" ");
			SqlExpression right = criteria.GetRight();
			// A bound parameter value is rebuilt as a typed value: STRING unless the column's
			// lowercased SystemDataType metadata is something other than "string", in which case
			// NUMBER; columns missing from the metadata stay STRING.
			if (criteria.IsRightParameter())
			{
				SqlValueExpression valueExpr = (SqlValueExpression)(object)criteria.GetRight();
				if (valueExpr != null && valueExpr.GetParameterValue() != null)
				{
					SqlValueType valueType = SqlValueType.STRING;
					string dataType = "string";
					if (columns.ContainsColumn(columnName))
					{
						dataType = columns.GetExtraInfo2(columnName, "SystemDataType").ToLower();
					}
					if (!dataType.Equals("string"))
					{
						valueType = SqlValueType.NUMBER;
					}
					right = new SqlValueExpression(valueType, valueExpr.GetParameterValueAsString());
				}
			}
			// A right side still recognised as a parameter is written by its name; anything else
			// is evaluated and quoted by SqlTokenizer, and evaluation errors are rethrown as
			// MirorelException.
			if (ExpressionParser.IsParameter(right))
			{
				builder.Append(((SqlValueExpression)(object)right).GetParameterName());
			}
			else
			{
				try
				{
					builder.Append(SqlTokenizer.Quote(right.Evaluate()));
				}
				catch (Exception ex)
				{
					throw new MirorelException("", MailException.GetMessage(ex));
				}
			}
			builder.Append(")");
		}

		/// <summary>
		/// Reads DbOptions.Dialect: no setting falls back to the Sqlite builder, a Dialect object
		/// is used as is, and any other value is cast to a dialect name. A value of another type
		/// fails that cast and, like any build error, is rethrown as MirorelException.
		/// </summary>
		private string BuildSql(SqlStatement statement)
		{
			try
			{
				object dialect = DataAccessRegistry.AppConfig.GetConfigAsObject(DbOptions.Dialect);
				if (dialect == null)
				{
					return SqlBuilder.CreateBuilder("Sqlite").Build(statement);
				}
				if (dialect is Dialect)
				{
					return SqlBuilder.CreateBuilder((Dialect)dialect).Build(statement);
				}
				return SqlBuilder.CreateBuilder((string)dialect).Build(statement);
			}
			catch (Exception ex)
			{
				throw new MirorelException("", MailException.GetMessage(ex));
			}
		}
	}
}
