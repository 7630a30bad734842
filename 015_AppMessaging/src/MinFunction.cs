/*
 * MIN aggregate whose type Prepare takes unchanged from its argument; Evaluate returns the first
 * parameter, or null when there are none.
 */
using System;
using EvdeFen.Sql;

namespace App.Messaging {
  /**
   * Internal implementation of "MIN" aggregate function.
   */
  internal sealed class MinFunction : AggregateFunction
  {
    public MinFunction(bool isServerFunc) : base("MIN", -99, isServerFunc) 
    {}

    public override Object Evaluate( Object[] parameters )
    {
      return (parameters == null || parameters.Length == 0) ? null : parameters[0];      
    }
  }
}
