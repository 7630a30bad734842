/*
 * Implements CASE. Evaluate walks (test, value) pairs starting at index 1 and returns the value of
 * the first test that matches: a true boolean when parameters[0] is null, or a value equal to
 * parameters[0] otherwise. An even parameter count means a final fallback value follows the pairs.
 * Prepare and GetFormulaType derive the result type by visiting the same value positions and
 * combining types pairwise through FindTypeHierarchy, the first from bound arguments and the
 * second from parsed expressions and per-table column metadata.
 */
using System;
using EvdeFen.Sql;

namespace App.Messaging {
  /// <summary>
  /// Internal implementation of "CASE" function.
  /// </summary>
  internal sealed class CaseFunction : SqlFunctionBase
  {        
      public const string CaseName = "CASE";
      private bool isServerFunction; 
      /// <summary>
      /// Static, so one comparer is shared by all instances, and only its EQUAL comparison is used.
      /// </summary>
      private static ComparisonEvaluator comparer = new ComparisonEvaluator();
      
      public CaseFunction()
        : this(false)
      {
      }
      public CaseFunction(bool isServerFunc) : base(CaseName, -99, 1, 255)
      {
	    isServerFunction = isServerFunc;
      }

        public override Object Evaluate(Object[] parameters)
        {
            if (parameters.Length != 0)
            {
                bool isSearchedCase = (parameters.Length % 2 == 0);
                // len is the last test index. With 5 parameters it is 4, covering pairs 1-2 and
                // 3-4. With 6 it is also 4, and parameters[5] is the fallback.
                int len = isSearchedCase ? parameters.Length - 2 : parameters.Length - 1;
                // With a null first parameter, only tests that are a boxed true bool match, and
                // null or non-bool tests are skipped.
                if (parameters[0] == null)
                {
                    for (int i = 1; i <= len; i += 2)
                    {
                        object caseExpr = parameters[i];

                        if ((caseExpr is bool) && (bool)caseExpr)
                        {
                            return parameters[i + 1]; // found match, return value
                        }
                    }
                }
                else
                {
                    // a case has form "expr0 == expri"                    
                    Object mainExpr = parameters[0];

                    for (int i = 1; i <= len; i += 2)
                    {
                        Object caseExpr = parameters[i];
                        if (comparer.Compare(mainExpr, caseExpr, EvdeFen.Sql.ComparisonType.EQUAL))
                        {
                            return parameters[i + 1]; // found match, return value
                        }
                    }
                }
                // When nothing matches, an odd count has no fallback and yields null.
                if (!isSearchedCase)
                {
                    return null;
                }
                else
                {
                    return parameters[parameters.Length - 1];
                }
            }
            else
            {
                return null;
            }
        }

      public override IFunctionArg Prepare(IFunctionArg[] args)
      {
        bool isSearchedCase = (args.Length % 2 == 0);
        int len = isSearchedCase ? args.Length - 2 : args.Length - 1;
        int dataType = -99;
        // The loop reads only value positions. Example with 6 arguments (len 4): i=1 reads args[2]
        // and i=3 reads args[4]; because 5 > 4 the step is then 1, so i=4 reads the fallback
        // args[5] and the loop ends at 5. With 2 arguments len is 0, the fallback is not read and
        // the type stays -99.
        for (int i = 1; i <= len; )
        {
          if (args[i + 1].GetStaticBinding() != null)
          {
            // A static literal NULL contributes nothing, so values NULL and type 11 give 11.
            if (args[i + 1].GetStaticBinding().GetValueType() != SqlValueType.NULL)
            {
              dataType = FindTypeHierarchy(dataType, args[i + 1].GetStaticBinding().GetDataType());
            }
          }
          else if (args[i + 1].GetDynamicBinding() != null)
          {
            dataType = FindTypeHierarchy(dataType, args[i + 1].GetDynamicBinding().GetDataType());
          }

          if (isSearchedCase && i + 2 > len)
          {
              i++;
          }
          else
          {
              i += 2;
          }
        }
        return new FunctionArgument(new MetaInfo(-1, "", "", "", "", GetName(), GetName(),
                                      dataType, 0, 0, 0, 0, false, false, false, true, true, false, false, null, null, null), null);
      }

      public override bool IsServerSideFunction()
      {
        return isServerFunction;
      }

      /// <summary>
      /// Returns the type from attached metadata when present. Otherwise only a CASE formula is
      /// inspected, and any other formula yields 16.
      /// </summary>
      public static int GetFormulaType(SqlFormulaColumn sqlFormulaColumn,
                                           KeyValueMap<string, ColumnInfoCollection> tableInfos,
                                           ColumnInfoCollection defaultInfo)
      {
        SqlColumnMeta l_metadata = sqlFormulaColumn.GetMetadata();

        if (l_metadata != null && l_metadata.GetInfo() != null)
        {
          return l_metadata.GetInfo().GetDataType();
        }

        if (StringUtil.EqualsIgnoreCase(CaseName, sqlFormulaColumn.GetColumnName()))
        {
          SqlCollection<SqlExpression> auxItems = sqlFormulaColumn.GetParameters();
          bool isSearchedCase = (auxItems.Size() % 2 == 0);
          int len = isSearchedCase ? auxItems.Size() - 2 : auxItems.Size() - 1;
          int dataType = -99;

          for (int i = 1; i <= len; )
          {
            // Same index walk as Prepare. Only literal values are combined through
            // FindTypeHierarchy. The column, operation, nested-formula and other branches assign
            // dataType directly, so the last such item replaces whatever came before.
            SqlExpression expr = auxItems.Get(i + 1);

            if (expr is SqlValueExpression)
            {
              SqlValue sqlValue = ((SqlValueExpression)expr).Evaluate();
              dataType = FindTypeHierarchy(dataType, sqlValue.GetDataType());
            }
            else if (expr is SqlGeneralColumn)
            {
              SqlGeneralColumn providerColumn = (SqlGeneralColumn)expr;
              string auxStr = (providerColumn.GetTable() == null) ? null : providerColumn.GetTable().GetAlias();

              // A qualified column is looked up in tableInfos by its lowercased table alias, and
              // an unqualified one in defaultInfo. A missing collection gives 16.
              ColumnInfoCollection info = StringUtil.IsNullOrEmpty(auxStr) ? defaultInfo : tableInfos.Get(auxStr.ToLower());

              if (info != null)
              {
                dataType = info.DataTypeByName(providerColumn.GetColumnName());
              }
              else
              {
                dataType = 16;
              }
            }
            else if (expr is SqlOperationExpression)
            {
              // An operation with operator 0 types as 16, and any other operator types as 8.
              if (((SqlOperationExpression)expr).GetOperator() == 0)
              {
                dataType = 16;
              }
              else
              {
                dataType = 8;
              }
            }
            else if (expr is SqlFormulaColumn)
            {
              dataType = GetFormulaType((SqlFormulaColumn)expr, tableInfos, defaultInfo);
            }
            else
            {
              dataType = 16;
            }

            if (isSearchedCase && i + 2 > len)
            {
              i++;
            }
            else
            {
              i += 2;
            }
          }

          return dataType;
        }
        return 16;
      }

      /// <summary>
      /// Combines two type codes: a first code of -99 defers to the second, and equal codes stay.
      /// Example: 2 then 10 gives 11, then 12 gives 12, then 8 gives 8. Pairs outside the listed
      /// groups, such as 8 with 16 or 11 with -99, give 16, and 16 then absorbs every later code
      /// except another 16.
      /// </summary>
      private static int FindTypeHierarchy(int typeA, int typeB)
      {
        if (typeA == -99)
        {
          return typeB;
        }
        if (typeA == typeB)
        {
          return typeB;
        }
        if (typeA == 12)
        {
          switch (typeB)
          {
            case 2:
            case 10:
            case 11:
            case 12:
              return 12;

            case 7:
            case 8:
            case 15:
              return 8;
          }
        }
        else if (typeA == 11 ||
                 typeA == 10 ||
                 typeA == 2)
        {
          switch (typeB)
          {
            case 12:
              return 12;

            case 2:
            case 10:
            case 11:
              return 11;

            case 7:
            case 8:
            case 15:
              return 8;
          }
        }
        else if (typeA == 8 || typeA == 15 || typeA == 7)
        {
          switch (typeB)
          {
            case 2:
            case 7:
            case 8:
            case 10:
            case 11:
            case 12:
            case 15:
              return 8;
          }
        }
        return 16;
      }
    }
}
