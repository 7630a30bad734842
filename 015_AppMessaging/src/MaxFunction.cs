/*
 * MAX aggregate whose type Prepare takes unchanged from its argument; Evaluate returns the first
 * parameter, or null when there are none.
 */
using System;
using EvdeFen.Sql;

namespace App.Messaging {
  /**
   * Internal implementation of "MAX" aggregate function.
   */
  internal sealed class MaxFunction : AggregateFunction
  {
    public MaxFunction(bool isServerFunc) : base("MAX", -99, isServerFunc) 
    {}

    public override Object Evaluate( Object[] parameters )
    {
      return (parameters == null || parameters.Length == 0) ? null : parameters[0];
    }

  }
}
