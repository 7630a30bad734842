/*
 * Implements AVG on the aggregate base, leaving the result type to be inferred and returning the
 * first parameter converted to double.
 */
using System;
using EvdeFen.Sql;

namespace App.Messaging {
  /**
   * Internal implementation of "AVG" aggregate function.
   */
  internal sealed class AverageFunction : AggregateFunction
  {
    public AverageFunction(bool isServerFunc) : base("AVG", -99, isServerFunc) 
    {}

    public override Object Evaluate( Object[] parameters )
    {
      // A null or empty parameter array yields the integer 0, not a double.
      if (parameters == null || parameters.Length == 0)
      {
        return 0;
      }
      return SqlFunctionBase.Converter.ToDouble(parameters[0], 0D );
    }

  }
}
