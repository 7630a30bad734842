using System;
using EvdeFen.Sql;

namespace App.Messaging {
  /**
 * Internal implementation of "ISNULL" function.
 */
  internal sealed class IsNullFunction : SqlFunctionBase
  {        
    public const string IsNullName = "ISNULL";
    private bool isServerFunction; 


    public IsNullFunction()
        : this(false)
      {
      }
    public IsNullFunction(bool isServerFunc) : base(IsNullName, -99, 2, 2)
    {
      isServerFunction = isServerFunc;
    }

      public override Object Evaluate(Object[] parameters)
      {
        // Checks that there are exactly two arguments, as set in the constructor.
        CheckArgumentCount(parameters);
        // examine whether the 1st param is null or empty
        if (parameters[0] == null || SqlFunctionBase.Converter.ToStringValue(parameters[0], null).Length <= 0)
        {
          // An empty string in the first argument is treated like null here, so ISNULL('', x)
          // returns x.
          return parameters[1]; // return the 2nd param instead
        }
        return parameters[0];
      }

      public override IFunctionArg Prepare(IFunctionArg[] args)
      {
        // 16 is used when there are no arguments or neither binding is present.
        int dataType = 16;

        if (args.Length != 0)
        {
          // use argument 1's data type.
          if (args[0].GetDynamicBinding() != null)
          {
            dataType = args[0].GetDynamicBinding().GetDataType();
          }
          else if (args[0].GetStaticBinding() != null)
          {
            // if the static binding is a null value, use the 2nd arg

            if (args[0].GetStaticBinding().GetValueType() == SqlValueType.NULL && args.Length > 1)
            {
              // Use the second argument's dynamic binding, else its static binding.
              if (args[1].GetDynamicBinding() != null)
              {
                dataType = args[1].GetDynamicBinding().GetDataType();
              }
              else if (args[1].GetStaticBinding() != null)
              {
                dataType = args[1].GetStaticBinding().GetDataType();
              }
            }
            else
            {
              dataType = args[0].GetStaticBinding().GetDataType();
            }
          }
        }
        return new FunctionArgument(new MetaInfo(-1, "", "", "", "", GetName(), GetName(),
                                      dataType, 0, 0, 0, 0, false, false, false, true, true, false, false, null, null, null), null);
      }

      public override bool IsServerSideFunction()
      {
        return isServerFunction;
      }

      public override bool IsDeterministic()
      {
        // The second argument may have another type than the first, whose type the column has:
        // its values are converted to it.
        return false;
      }

      /// <summary>
      /// Types the first argument when it is a plain column, using the table name rather than the
      /// alias as the key; anything else gives 16.
      /// </summary>
      public static int GetColumnArgType(SqlFormulaColumn sqlFormulaColumn, 
                                             KeyValueMap<string, ColumnInfoCollection> tableInfos,
                                             ColumnInfoCollection defaultInfo)
      {
        SqlCollection<SqlExpression> sqlCollection = sqlFormulaColumn.GetParameters();
        int dataType = 16;

        if (sqlCollection != null && sqlCollection.Size() > 0)
        {
          SqlExpression sqlExpression = sqlCollection.Get(0);

          if (sqlExpression is SqlGeneralColumn)
          {
            // column
            SqlGeneralColumn sqlColumn = (SqlGeneralColumn)sqlExpression;
            string fname = sqlColumn.GetTableName();

            ColumnInfoCollection resultSetInfo = StringUtil.IsNullOrEmpty(fname) ? defaultInfo : tableInfos.Get(
                                                                             fname.ToLower());

            if (resultSetInfo != null)
            {
              dataType = resultSetInfo.DataTypeByName(sqlColumn.GetColumnName());
            }
          }
        }
        return dataType;
      }
    }
}
