/*
 * SQL tree modifier that rewrites numeric literals held as strings so that their text follows the
 * connection's culture instead of the invariant culture. It visits select-list columns that carry
 * a value expression and comparison criteria that pair a column with a literal. In criteria, a
 * bound parameter on the left is first turned into a plain literal. CoerceColumnValue finds the
 * column's type through the statement's resolved table and the connection's column metadata, and
 * ConvertNumber reparses and reformats the text for types 8 and 7. The static Format helpers
 * render values for a given culture.
 */
using System;
using System.Globalization;
using EvdeFen.Sql;

namespace App.Messaging
{
    internal class ColumnValueCoercer : SqlModifier
    {
        /// <summary>
        /// Supplies the culture, which decides whether any rewrite happens, and the statement's
        /// column metadata.
        /// </summary>
        private ConnectionBase connection;
        private const string DefaultDateFormat = "yyyy-MM-dd HH:mm:ss";


        public ColumnValueCoercer(ConnectionBase schemaUtils)
        {
            connection = schemaUtils;
        }

        protected override SqlColumn Visit(SqlColumn col)
        {
          // Only select-list general columns with a value expression are coerced. With a null
          // literal argument CoerceColumnValue returns a column, so the cast holds.
          if (_clause == CLAUSE_TYPE.COLUMNS && col is SqlGeneralColumn)
          {
            SqlGeneralColumn sqlCol = (SqlGeneralColumn) col;

            if (sqlCol.GetValueExpr() != null)
            {
              return (SqlColumn)CoerceColumnValue(sqlCol, null);
            }
          }

          return base.Visit( col );
        }

        protected override SqlConditionNode Visit(SqlConditionNode node)
        {
            if (node is SqlCriteria)
            {
              SqlCriteria sqlCriteria = (SqlCriteria)node;

              SqlExpression sqlExpressionLeft = sqlCriteria.GetLeft();
              SqlExpression sqlExpressionRight = sqlCriteria.GetRight();

              // Bound Parameters
              if (ExpressionParser.IsParameter( sqlExpressionLeft ) )
              {
                // The replacement literal's kind follows the original value: a null instance for
                // null, NUMBER for numerics, BOOLEAN for bool and STRING for anything else, each
                // holding GetValueAsString(null) text. Because the left side now differs by
                // reference, a new criteria is returned even when no coercion follows.
                SqlValueExpression sqlValueExpression = (SqlValueExpression) sqlExpressionLeft;
                
                if (sqlValueExpression != null)
                {
                  SqlValue sqlValue = sqlValueExpression.Evaluate();

                  object obj = sqlValue.GetOriginalValue();
                  if (obj == null)
                  {
                    sqlExpressionLeft = new SqlValueExpression( SqlValue.GetNullValueInstance() );
                  }
                  else if ( ProviderHelper.IsNumeric(obj) )
                  {
                    sqlExpressionLeft = new SqlValueExpression(SqlValueType.NUMBER, sqlValue.GetValueAsString( null ));
                  }
                  else if (obj is bool)
                  {
                    sqlExpressionLeft = new SqlValueExpression(SqlValueType.BOOLEAN, sqlValue.GetValueAsString( null ));
                  }
                  else
                  {
                    sqlExpressionLeft = new SqlValueExpression(SqlValueType.STRING, sqlValue.GetValueAsString( null ));
                  }
                }
              }

              // Either operand order is handled. The literal side receives the coerced literal, or
              // keeps the same reference when nothing changed.
              if (sqlExpressionLeft is SqlGeneralColumn && sqlExpressionRight is SqlValueExpression)
              {
                sqlExpressionRight = CoerceColumnValue((SqlGeneralColumn)sqlExpressionLeft, (SqlValueExpression)sqlExpressionRight);
              }
              else if (sqlExpressionLeft is SqlValueExpression && sqlExpressionRight is SqlGeneralColumn)
              {
                sqlExpressionLeft = CoerceColumnValue( (SqlGeneralColumn)sqlExpressionRight, (SqlValueExpression)sqlExpressionLeft );
              }

              // Reference comparison: the criteria is rebuilt with the same operator and custom
              // operator only when a side was replaced.
              if ((sqlExpressionLeft != sqlCriteria.GetLeft()) || (sqlExpressionRight != sqlCriteria.GetRight()))
              {
                return new SqlCriteria( sqlExpressionLeft, sqlCriteria.GetOperator(), sqlCriteria.GetCustomOp(), sqlExpressionRight );
              }
            }

            return node;
        }

        private SqlExpression CoerceColumnValue(SqlGeneralColumn sqlColumn, SqlValueExpression sqlValueExpression)
        {
          // flag records the caller. It is true for a criteria literal, where a literal is
          // returned, and false for a select column, where the column, rebuilt or not, is
          // returned.
          bool flag = true;
          if (sqlValueExpression == null)
          {
            if (sqlColumn.GetValueExpr() is SqlValueExpression)
            {
              sqlValueExpression = (SqlValueExpression)sqlColumn.GetValueExpr();
            }
            flag = false;
          }

          // Parameters and NULL values are left as they are.
          if (sqlValueExpression != null && !sqlValueExpression.IsParameter())
          {
            SqlValue sqlColumnValue = sqlValueExpression == null ? null : sqlValueExpression.Evaluate();

            if (sqlColumnValue != null && sqlColumnValue.GetValueType() != SqlValueType.NULL)
            {
              object sqlValue = sqlColumnValue.GetOriginalValue();

              CultureInfo former = connection.GetConnectionStringBuilder().GetCulture();
              CultureInfo latter = CultureInfo.InvariantCulture;

              // Only string text of NUMBER kind is rewritten, and only when the connection culture
              // differs from the invariant culture.
              if (sqlValue is String && IsNumberType( sqlColumnValue.GetValueType()) && !this.IsSameCulture(former, latter))
              {
                // The column's table is resolved through its alias, and the table's metadata is
                // found under its lowercased name.
                SqlTable sqlTable =
                  _statement.GetResolvedTable( sqlColumn.GetTable() == null ? null : sqlColumn.GetTable().GetAlias());

                ColumnInfoCollection resultSetInfo =
                  connection.ResolveStatementColumns( _statement ).Get( sqlTable.GetName().ToLower() );

                // Parses with the invariant culture and formats with the connection culture.
                // Example: with a culture using a comma decimal separator, 1234.5 on a type 8
                // column becomes 1234,5.
                String former1 = this.ConvertNumber(resultSetInfo, sqlColumn.GetColumnName(),
                                      (String)sqlValue, latter, former);

                // Unchanged text keeps the original expression, so the caller sees no replacement.
                if (!((String)sqlValue).Equals(former1))
                {
                  sqlValueExpression = new SqlValueExpression(null,
                                            new SqlValue(sqlColumnValue.GetValueType(), former1, former));

                  if (flag)
                  {
                    return sqlValueExpression;
                  }
                  else if (sqlColumn.HasAlias())
                  {
                    return new SqlGeneralColumn(sqlColumn.GetTable(), sqlColumn.GetColumnName(), sqlColumn.GetAlias(),
                                                sqlValueExpression);
                  }
                  else
                  {
                    return new SqlGeneralColumn(sqlColumn.GetTable(), sqlColumn.GetColumnName(), sqlValueExpression);
                  }
                }
              }
            }
          }
          return flag ? sqlValueExpression : sqlColumn;
        }

        /// <summary>
        /// Two null cultures count as the same; otherwise CultureInfo.Equals decides.
        /// </summary>
        private bool IsSameCulture(CultureInfo cultureInfo, CultureInfo cultureInfo1)
        {
          if (cultureInfo == null)
          {
            return cultureInfo1 == null;
          }
          else
          {
            return cultureInfo.Equals(cultureInfo1);
          }
        }

        /// <summary>
        /// Returns val unchanged in these cases: it is null or empty, the metadata is missing or
        /// empty, the field is absent (the type stays 16), the type is neither 8 nor 7, or parsing
        /// throws.
        /// </summary>
        private string ConvertNumber(
                                             ColumnInfoCollection schemaInfo, string fieldName, string val, CultureInfo sourceLocale,
                                             CultureInfo targetLocale)
        {
          // shortcircuit if we can
          if (val == null || val.Length <= 0 || schemaInfo == null || schemaInfo.Count() <= 0)
          {
            return val;
          }

          String retVal = val;
          int dataType = 16; // default data type

          if (schemaInfo.ContainsKey(fieldName))
          {
            try
            {
              dataType = schemaInfo.DataTypeByName(fieldName);
            }
            catch (Exception)
            {
              // field may not be present
              return retVal;
            }
          }

          // Type 8 parses as double, accepting an exponent, thousands separators and surrounding
          // white space. Type 7 parses as decimal with Decimal.Parse's default number style.
          if (dataType == 8)
          {
            try
            {
              IFormatProvider format = sourceLocale.NumberFormat;
              retVal = FormatDouble(Double.Parse(val, NumberStyles.Float | NumberStyles.AllowThousands | NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite, format),
                                      targetLocale);
            }
            catch (Exception)
            {
            }
          }
          else if (dataType == 7)
          {
            try
            {
              IFormatProvider format = sourceLocale.NumberFormat;
              retVal = FormatDecimal(Decimal.Parse(retVal, format), targetLocale);
            }
            catch (Exception)
            {
            }
          }
          return retVal;
        }

        private static bool IsNumberType(SqlValueType valueType)
        {
          if (valueType == SqlValueType.NUMBER)
          {
            return true;
          }
          return false;
        }

        public static string FormatDouble(double val, CultureInfo cultureInfo)
        {
          // A null format means the general format, rendered in the given culture.
          return val.ToString(null, cultureInfo);
        }

        public static string FormatDecimal( decimal val, CultureInfo cultureInfo )
        {
          return val.ToString( null, cultureInfo );
        }

        public static string FormatDate(DateTime date, CultureInfo cultureInfo)
        {
          // The first configured preferred date format is used. With none configured, or an empty
          // list, DefaultDateFormat is used.
          String[] dateFormats = DataAccessRegistry.OptionBuilder.GetConfigAsStringArray(DbOptions.PreferredDateFormats);
          String preferredFormat = ((dateFormats != null) && (dateFormats.Length > 0)) ? dateFormats[0] : DefaultDateFormat;
          return date.ToString(preferredFormat, cultureInfo);
        }
    }
}
