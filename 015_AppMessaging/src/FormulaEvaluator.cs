/*
 * Computes the value of one computed (formula) column of a parsed SQL statement for one row.
 * Create resolves the function through the connection's resolver and checks the argument count, so
 * a bad formula fails when it is built rather than when it is read. Evaluate reduces each
 * parameter expression to a plain object by walking it recursively, then passes the array to the
 * function. Nested formulas get their own evaluator, constants are evaluated directly, and column
 * references are read from the row. A row is either a DataRow2 read by a built name or an
 * IResultSet read by position, and positions found in result sets are kept in columnIndexCache.
 */
using EvdeFen.Sql;

namespace App.Messaging
{
      internal class FormulaEvaluator : IFormula
      {
            private ConnectionBase connection;
            private SqlStatement statement;
            private SqlFormulaColumn column;
            private IFunctionResolver resolver;
            private IFunction function;
            private string tableName;
            private ColumnInfoCollection columns;
            private ValueConverter schemaConverter;
            private ValueConverter queryConverter;
            private string functionMode;
            /// <summary>
            /// Maps each column to its position in a result set's metadata, with -1 for not found.
            /// FindColumnIndex fills it on the first lookup of a column and nothing clears it, so a
            /// cached position is reused for every later result set passed to this evaluator.
            /// </summary>
            private KeyValueMap<SqlColumn, int> columnIndexCache = new KeyValueMap<SqlColumn, int>();

            /// <summary>
            /// Instances come only from Create, which sets the fields before returning.
            /// </summary>
            private FormulaEvaluator()
            {
            }

            /// <summary>
            /// Resolves the function once, when the evaluator is built. When there is no statement,
            /// the table name given to the registry is the literal "Dummy".
            /// </summary>
            public static FormulaEvaluator Create(ConnectionBase connection, SqlStatement statement, SqlFormulaColumn column, string tableName, ColumnInfoCollection columns, string functionMode)
            {
                  FormulaEvaluator evaluator = new FormulaEvaluator();
                  evaluator.connection = connection;
                  evaluator.schemaConverter = connection.GetSchemaFormatter();
                  evaluator.queryConverter = connection.GetQueryFormatter();
                  evaluator.resolver = connection.GetFunctionResolver(statement);
                  evaluator.statement = statement;
                  evaluator.column = column;
                  evaluator.functionMode = functionMode;
                  string statementTable = statement == null ? "Dummy" : statement.GetTableName();
                  evaluator.function = FunctionRegistry2.ResolveFunctionCore(evaluator.resolver, connection.CreateQueryEvaluation(), statementTable, statement, column, functionMode);
                  evaluator.tableName = tableName;
                  // Validate runs before columns is assigned and throws on an unknown function or
                  // a wrong parameter count, so Create never returns an evaluator whose function
                  // is null.
                  evaluator.Validate();
                  evaluator.columns = columns;
                  return evaluator;
            }

            private void Validate()
            {
                  if (this.function == null)
                  {
                        throw ErrorFactory2.Create("sql:function", "Unknown function: {0}", new object[] { column.GetColumnName() });
                  }

                  // A maximum of -1 means no upper bound. For example, with a maximum of 2, three
                  // parameters throw, while with -1 any count passes; the minimum is checked in
                  // every case.
                  if (this.function.GetMaxArgs() != -1 && column.GetParameters().Size() > this.function.GetMaxArgs())
                  {
                        throw ErrorFactory2.Create("sql:function", "Function '{0}' accepts at most {1} arguments", new object[] { column.GetColumnName(), this.function.GetMaxArgs() });
                  }

                  if (column.GetParameters().Size() < this.function.GetMinArgs())
                  {
                        throw ErrorFactory2.Create("sql:function", "Function '{0}' accepts at least {1} arguments", new object[] { column.GetColumnName(), this.function.GetMinArgs() });
                  }
            }

            public ConnectionBase GetConnection()
            {
                  return connection;
            }

            public ColumnInfoCollection GetResultMetadata()
            {
                  return columns;
            }

            public ValueConverter GetConnectionOptions()
            {
                  return schemaConverter;
            }

            public ValueConverter GetAlternateOptions()
            {
                  return queryConverter;
            }

            public SqlStatement GetStatement()
            {
                  return statement;
            }

            public SqlFormulaColumn GetColumn()
            {
                  return column;
            }

            public IFunction GetFunction()
            {
                  return this.function;
            }

            /// <summary>
            /// The row may be a DataRow2, an IResultSet or null. Null works only for formulas with
            /// no column references, because ResolveColumnValue throws without a row.
            /// </summary>
            public object Evaluate(object row)
            {
                  return EvaluateFormula(this, row);
            }

            /// <summary>
            /// Returns -1 for any source that is not an IResultSet. For a result set each column is
            /// looked up only once and the outcome is cached, including -1, so a column missing
            /// from the first result set stays missing for this cache.
            /// </summary>
            private static int FindColumnIndex(KeyValueMap<SqlColumn, int> cache, object source, SqlStatement statement, SqlColumn column)
            {
                  int index = -1;

                  if (source is IResultSet)
                  {
                        // Only join queries pass a table alias to the metadata lookup; in other
                        // statements tableAlias stays null.
                        bool isJoin = statement != null && statement.IsJoinQuery();

                        if (!cache.ContainsKey(column))
                        {
                              ColumnInfoCollection metadata = new ColumnInfoCollection(((IResultSet)source).GetMetadata());
                              string tableAlias = null;

                              if (isJoin)
                              {
                                    SqlTable table = column.GetTable();
                                    tableAlias = table == null ? null : table.GetAlias();
                              }

                              string columnName = column.GetColumnName();
                              string columnAlias;

                              // A plain column uses its alias in the lookup only when the
                              // SourceResolvesAliases option is on (default false); every other
                              // column kind always passes its alias.
                              if (column is SqlGeneralColumn)
                              {
                                    if (DataAccessRegistry.OptionBuilder.GetConfigAsBoolean(DbOptions.SourceResolvesAliases, false))
                                    {
                                          columnAlias = column.GetAlias();
                                    }
                                    else
                                    {
                                          columnAlias = null;
                                    }
                              }
                              else
                              {
                                    columnAlias = column.GetAlias();
                              }

                              // A formula without an alias comes first under the built name
                              // FormulaPushdownModifier fetches a formula argument by.
                              index = column is SqlFormulaColumn && !column.HasAlias() ? metadata.FindColumnIndex(tableAlias, columnName, ProviderHelper.BuildFormulaColumnName((SqlFormulaColumn)column)) : -1;
                              // When the search under the built formula name did not apply or
                              // found nothing, the lookup falls back to table alias, column name
                              // and column alias.
                              index = index > -1 ? index : metadata.FindColumnIndex(tableAlias, columnName, columnAlias);
                              cache.Put(column, index);
                        }
                        else
                        {
                              index = cache.Get(column);
                        }
                  }

                  return index;
            }

            /// <summary>
            /// A DataRow2 is read by a built name and an IResultSet by its cached position. A null
            /// source, or a source of any other kind, yields null.
            /// </summary>
            private static object GetColumnValue(KeyValueMap<SqlColumn, int> cache, object source, SqlStatement statement, SqlColumn column, ColumnInfoCollection columns)
            {
                  if (source == null)
                  {
                        return null;
                  }

                  DataRow2 record;
                  string name;
                  string[] parts;

                  if (source is DataRow2)
                  {
                        record = (DataRow2)source;
                        name = column.GetAlias();
                        // Only the last dot-separated part of the alias is kept, so alias
                        // "t.price" gives "price". ResolveInternalName may then replace that part.
                        parts = name.Split(new char[] { '.' });

                        if (parts.Length != 0)
                        {
                              name = ResolveInternalName(parts[parts.Length - 1], columns);

                              // A table name is prefixed with "." for indexed records and with "_"
                              // for others. For example, table "orders" and name "Price" give
                              // "orders.price" on an indexed record (which is also lowercased
                              // below) and "orders_Price" otherwise.
                              if (column.GetTableName() != null && !column.GetTableName().Equals(""))
                              {
                                    if (record.IsIndexed())
                                    {
                                          name = column.GetTableName() + "." + name;
                                    }
                                    else
                                    {
                                          name = column.GetTableName() + "_" + name;
                                    }
                              }

                              if (record.IsIndexed())
                              {
                                    name = name.ToLower();
                              }
                        }

                        return record.GetValue(name);
                  }

                  IResultSet resultSet;
                  int index;
                  object value;

                  if (source is IResultSet)
                  {
                        resultSet = (IResultSet)source;

                        try
                        {
                              index = FindColumnIndex(cache, resultSet, statement, column);
                              // A column absent from the result metadata reads as null instead of
                              // failing.
                              value = index > -1 ? resultSet.GetValue(index) : null;
                        }
                        catch (System.Exception ex)
                        {
                              // Any read failure is rethrown as MirorelException carrying only the
                              // message text.
                              throw new MirorelException("", MailException.GetMessage(ex));
                        }
                  }
                  else
                  {
                        return null;
                  }

                  return value;
            }

            /// <summary>
            /// A null column, or a column without an expression, yields null; otherwise the SQL
            /// value is turned into a plain object.
            /// </summary>
            private static object EvaluateConstant(SqlConstantColumn column)
            {
                  if (column == null)
                  {
                        return null;
                  }

                  SqlExpression expression = column.GetExpr();

                  if (expression == null)
                  {
                        return null;
                  }

                  return SqlUtilities.GetObjectFromSqlValue(expression.Evaluate());
            }

            /// <summary>
            /// A null row throws, because a column reference cannot be read without data. For a
            /// plain column, the statement's resolved column replaces the given one when the row is
            /// a DataRow2 or the result set has a position for it; otherwise the original column is
            /// read.
            /// </summary>
            private static object ResolveColumnValue(SqlColumn column, FormulaEvaluator evaluator, object source, ColumnInfoCollection columns)
            {
                  if (source == null)
                  {
                        throw ErrorFactory2.Create("Formula", "This function is result dependent and cannot be evaluated statically.", System.Array.Empty<object>());
                  }

                  SqlStatement statement = evaluator.GetStatement();

                  if (statement != null && column is SqlGeneralColumn)
                  {
                        SqlColumn resolved = statement.GetResolvedColumn(column.GetTableName(), column.GetColumnName());

                        if (resolved != null)
                        {
                              // This probe also caches the resolved column's position, including
                              // -1.
                              if (FindColumnIndex(evaluator.columnIndexCache, source, evaluator.statement, resolved) > -1 || source is DataRow2)
                              {
                                    column = resolved;
                              }
                        }
                  }

                  return GetColumnValue(evaluator.columnIndexCache, source, evaluator.statement, column, columns);
            }

            /// <summary>
            /// A column or nested-operation operand is evaluated and wrapped as a value: strings and
            /// booleans keep their type and anything else is passed as a number. Other operands are
            /// returned as they are.
            /// </summary>
            private static SqlExpression WrapOperand(SqlExpression operand, FormulaEvaluator evaluator, object source, ColumnInfoCollection columns)
            {
                  if (!(operand is SqlColumn || operand is SqlOperationExpression))
                  {
                        return operand;
                  }
                  // Evaluation recurses through EvaluateExpression, so nested operations are
                  // reduced to a single value before being wrapped.
                  object value = EvaluateExpression(operand, evaluator, source, columns);

                  if (value == null)
                  {
                        return new SqlValueExpression(SqlValue.GetNullValueInstance());
                  }
                  else if (value is string)
                  {
                        return new SqlValueExpression(SqlValueType.STRING, value.ToString());
                  }
                  else if (value is bool)
                  {
                        return new SqlValueExpression(SqlValueType.BOOLEAN, value.ToString());
                  }
                  else
                  {
                        return new SqlValueExpression(SqlValueType.NUMBER, value.ToString());
                  }
            }

            /// <summary>
            /// Reduces an expression to a plain object by testing its kind in this order; the first
            /// match wins, and an expression matching none returns null.
            /// </summary>
            private static object EvaluateExpression(object expression, FormulaEvaluator evaluator, object source, ColumnInfoCollection columns)
            {
                  if (expression is SqlFormulaColumn)
                  {
                        // A nested formula gets a new evaluator on every call. That evaluator
                        // re-resolves and re-validates its function and starts with an empty index
                        // cache.
                        return EvaluateFormula(Create(evaluator.connection, evaluator.statement, (SqlFormulaColumn)expression, evaluator.tableName, evaluator.columns, evaluator.functionMode), source);
                  }

                  if (expression is SqlConstantColumn)
                  {
                        return EvaluateConstant((SqlConstantColumn)expression);
                  }

                  if (expression is SqlColumn)
                  {
                        return ResolveColumnValue((SqlColumn)expression, evaluator, source, columns);
                  }

                  if (expression is SqlSubQueryExpression)
                  {
                        // A subquery's value is read as a column named by
                        // FormulaPushdownModifier.GetSubQueryName. A fresh cache is passed each
                        // time, so its position is not kept.
                        SqlColumn computed = new SqlGeneralColumn(FormulaPushdownModifier.GetSubQueryName((SqlSubQueryExpression)expression));
                        return GetColumnValue(new KeyValueMap<SqlColumn, int>(), source, evaluator.statement, computed, columns);
                  }

                  if (expression is SqlToken)
                  {
                        return ((SqlToken)expression).Value;
                  }

                  if (expression is SqlOperationExpression)
                  {
                        SqlOperationExpression operation = (SqlOperationExpression)expression;
                        // Column and nested-operation operands are evaluated first and wrapped
                        // back into value expressions, so the operator sees literals only.
                        SqlExpression left = WrapOperand(operation.GetLeft(), evaluator, source, columns);
                        SqlExpression right = WrapOperand(operation.GetRight(), evaluator, source, columns);

                        try
                        {
                              // The operation is rebuilt from the wrapped literals and evaluated.
                              // The SQL result is mapped back to null, a number, a boolean or a
                              // string, with 0, false and null passed as the getters' fallbacks.
                              SqlValue result = new SqlOperationExpression(operation.GetOperator(), left, right).Evaluate();
                              SqlValueType resultType = result.GetValueType();

                              if (resultType == SqlValueType.NULL)
                              {
                                    return null;
                              }
                              else if (resultType == SqlValueType.NUMBER)
                              {
                                    return result.GetValueAsNumber(0);
                              }
                              else if (resultType == SqlValueType.BOOLEAN)
                              {
                                    return result.GetValueAsBool(false);
                              }
                              else
                              {
                                    return result.GetValueAsString(null);
                              }
                        }
                        catch (System.Exception ex)
                        {
                              throw new MirorelException("", MailException.GetMessage(ex));
                        }
                  }
                  else if (expression is SqlExpression && ((SqlExpression)expression).IsEvaluatable())
                  {
                        // Any other expression that reports itself evaluatable is evaluated
                        // directly, with the same mapping of result types.
                        try
                        {
                              SqlValue result = ((SqlExpression)expression).Evaluate();
                              SqlValueType resultType = result.GetValueType();

                              if (resultType == SqlValueType.NULL)
                              {
                                    return null;
                              }
                              else if (resultType == SqlValueType.NUMBER)
                              {
                                    return result.GetValueAsNumber(0);
                              }
                              else if (resultType == SqlValueType.BOOLEAN)
                              {
                                    return result.GetValueAsBool(false);
                              }
                              else
                              {
                                    return result.GetValueAsString(null);
                              }
                        }
                        catch (System.Exception ex)
                        {
                              throw new MirorelException("", MailException.GetMessage(ex));
                        }
                  }
                  else
                  if (expression is SqlCondition)
                  {
                        SqlCondition condition = (SqlCondition)expression;
                        // Both sides are always evaluated; there is no short-circuit.
                        object leftValue = EvaluateExpression(condition.GetLeft(), evaluator, source, columns);
                        object rightValue = EvaluateExpression(condition.GetRight(), evaluator, source, columns);

                        if (condition.GetLogicOp() == SqlLogicalOperator.And)
                        {
                              // AND and OR give true only when both sides are booleans. A null or
                              // non-boolean side makes either one false, so OR of true and null is
                              // false. Any other logical operator gives false.
                              return leftValue is bool && rightValue is bool && (bool)leftValue && (bool)rightValue;
                        }
                        else if (condition.GetLogicOp() == SqlLogicalOperator.Or)
                        {
                              return leftValue is bool && rightValue is bool && ((bool)leftValue || (bool)rightValue);
                        }

                        return false;
                  }
                  else
                  if (expression is SqlCriteria)
                  {
                        SqlCriteria criteria = (SqlCriteria)expression;
                        object leftValue = EvaluateExpression(criteria.GetLeft(), evaluator, source, columns);
                        object rightValue = EvaluateExpression(criteria.GetRight(), evaluator, source, columns);
                        ComparisonType comparison = criteria.GetOperator();

                        // When either side is null, comparison types numbered 1 to 6 yield null
                        // instead of a boolean. That null passes through an enclosing NOT and
                        // counts as false in an enclosing AND or OR; other comparison types still
                        // reach the comparer.
                        if (leftValue == null || rightValue == null)
                        {
                              if ((int)comparison >= 1 && (int)comparison <= 6)
                              {
                                    return null;
                              }
                        }

                        try
                        {
                              return comparer.Compare(leftValue, rightValue, criteria.GetOperator());
                        }
                        catch (System.Exception)
                        {
                              // A comparison that throws counts as false.
                              return false;
                        }
                  }
                  else
                  if (expression is SqlConditionNot)
                  {
                        // NOT passes null through; otherwise the value is compared with false, so
                        // true gives false and false gives true.
                        object value = EvaluateExpression(((SqlConditionNot)expression).GetCondition(), evaluator, source, columns);

                        if (value == null)
                        {
                              return null;
                        }

                        try
                        {
                              return comparer.Compare(false, value, ComparisonType.EQUAL);
                        }
                        catch (System.Exception)
                        {
                              return false;
                        }
                  }
                  else
                  if (expression is SqlExpressionList)
                  {
                        // A list becomes an object array holding its items in order, each
                        // evaluated by the same rules.
                        SqlExpression[] items = ((SqlExpressionList)expression).GetExprList();
                        object[] values = new object[items.Length];

                        for (int index = 0; index < items.Length; index++)
                        {
                              values[index] = EvaluateExpression(items[index], evaluator, source, columns);
                        }

                        return values;
                  }

                  return null;
            }

            /// <summary>
            /// Returns null when there is no resolver or function. A function derived from
            /// SqlFunctionBase2 receives the evaluator and the row as its first two arguments,
            /// ahead of the parameter values.
            /// </summary>
            private static object EvaluateFormula(FormulaEvaluator evaluator, object source)
            {
                  if (evaluator == null || evaluator.resolver == null)
                  {
                        return null;
                  }

                  ItemList<object> arguments = new ItemList<object>();
                  IFunction function = evaluator.GetFunction();

                  if (function == null)
                  {
                        return null;
                  }

                  if (function is SqlFunctionBase2)
                  {
                        arguments.Add(evaluator);
                        arguments.Add(source);
                  }

                  ColumnInfoCollection columns = evaluator.GetResultMetadata();
                  SqlFormulaColumn column = evaluator.GetColumn();

                  // A server-side function is not computed here; its value is read from the row as
                  // if it were a column, and its parameters are not evaluated.
                  if (evaluator.GetFunction() != null && evaluator.GetFunction().IsServerSideFunction())
                  {
                        return ResolveColumnValue(column, evaluator, source, columns);
                  }

                  int count = column.GetParameters().Size();

                  for (int index = 0; index < count; index++)
                  {
                        object parameter = column.GetParameters().Get(index);
                        arguments.Add(EvaluateExpression(parameter, evaluator, source, columns));
                  }

                  // For example, a SqlFunctionBase2 function with parameters p1 and p2 receives
                  // [evaluator, row, p1, p2], and any other function receives [p1, p2].
                  object[] values = arguments.ToArray(typeof(object));
                  return function.Evaluate(values);
            }

            /// <summary>
            /// Swaps the name for the column's "internalcolumnname" extra info, but only when the
            /// UseInternalName option is on and metadata is present. A missing or empty value, or
            /// any exception during the lookup, leaves the name unchanged.
            /// </summary>
            private static string ResolveInternalName(string name, ColumnInfoCollection columns)
            {
                  string result = name;

                  if (DataAccessRegistry.OptionBuilder.GetConfigAsBoolean(DbOptions.UseInternalName) && columns != null)
                  {
                        try
                        {
                              if (columns.ContainsTableColumn(null, name))
                              {
                                    result = columns.GetExtraInfo2(name, "internalcolumnname");
                              }

                              if (result == null || result.Length <= 0)
                              {
                                    result = name;
                              }
                        }
                        catch (System.Exception)
                        {
                        }
                  }

                  return result;
            }
            /// <summary>
            /// One comparer is shared by all evaluators for criteria and NOT.
            /// </summary>
            private static ComparisonEvaluator comparer = new ComparisonEvaluator();
      }
}
