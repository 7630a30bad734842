/*
 * SUM aggregate whose type Prepare infers and widens from its argument; Evaluate returns the first
 * parameter, or null when there are none.
 */
using System;

using EvdeFen.Sql;

namespace App.Messaging {
  /**
   * Internal implementation of "SUM" aggregate function
   */

  internal sealed class SumFunction : AggregateFunction
  {
    public SumFunction(bool isServerFunc) : base("SUM", -99, isServerFunc) 
    {}

    public override Object Evaluate( Object[] parameters )
    {
      return (parameters == null || parameters.Length == 0) ? null : parameters[0];
    }

  }
}
