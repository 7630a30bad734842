/*
 * Base for aggregate functions taking exactly one argument, as the base constructor receives 1 and
 * 1 as its argument bounds. Subclasses supply Evaluate. Prepare builds the result column's
 * metadata and, when the declared return type is -99, infers the type from the argument's static
 * binding, else its dynamic binding, and then adjusts it by function name. Each subclass reports
 * itself deterministic and aggregate, and whether it is server-side is fixed at construction.
 */
using System;
using EvdeFen.Sql;

namespace App.Messaging {
  internal abstract class AggregateFunction : SqlFunctionBase
  {
    private bool serverSideFunction;
    public override abstract Object Evaluate(Object[] parameters);

    public AggregateFunction(string name, int returnType, bool serverSideFunc)
        : base(name, returnType, 1, 1)
      {
        serverSideFunction = serverSideFunc;
      }

      public override bool IsDeterministic()
      {
        return true;
      }

      public override IFunctionArg Prepare(IFunctionArg[] args)
      {
        int retType = GetReturnDataType();

        // A concrete declared type is used unchanged. With -99 and no binding on the argument, the
        // type stays -99 unless one of the name rules below replaces it.
        if (retType == -99 /*DataTypes.UNKNOWN*/ && IsAggregateFunction())
        {
          if (args.Length != 1)
          {
            throw ErrorMessages.CreateException("Function", ErrorMessages.Format("Wrong list of parameters in the aggregate function {0}",
                                           new Object[] {GetName()}), new object[0]);
          }

          if (args[0].GetStaticBinding() != null)
          {
            retType = args[0].GetStaticBinding().GetDataType();
          }
          else if (args[0].GetDynamicBinding() != null)
          {
            retType = args[0].GetDynamicBinding().GetDataType();
          }

          // Name tests ignore case. Example: SUM over type 2 gives 11, over 10 or 11 gives 12, and
          // any other type, such as 8, is kept.
          if (StringUtil.EqualsIgnoreCase("SUM", GetName()))
          {
            switch (retType)
            {
              case 2:
                retType = 11;
                break;

              case 10:
              case 11:
                retType = 12;
                break;
            }
          }
          else if (StringUtil.EqualsIgnoreCase("AVG", GetName()) || StringUtil.EqualsIgnoreCase("MEDIAN", GetName()))
          {
            // Types 5, 6, 7 and 17 are kept, and every other type, including a still-unknown -99,
            // becomes 8.
            switch (retType)
            {
              case 5:
              case 6:
              case 7:
              case 17:
                break;

              default:
                retType = 8;
                break;
            }
          }
          else if (StringUtil.EqualsIgnoreCase("COUNT", GetName()))
          {
            // COUNT yields 11 whatever the argument type.
            retType = 11;
          }
        }

        return new FunctionArgument(new MetaInfo(-1, "", "", "", "", GetName(), GetName(), retType,
                                      0, 0, 0, 0, false, false, false, true, true, false, false, null, null, null), null);
      }

      public override bool IsAggregateFunction()
      {
        return true;
      }

      public override bool IsServerSideFunction()
      {
        return serverSideFunction;
      }
    }
}
