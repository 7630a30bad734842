/*
 * COUNT aggregate with fixed type 11, so Prepare keeps that type without inference; Evaluate
 * always returns 1.
 */
using System;
using EvdeFen.Sql;

namespace App.Messaging {
  /**
   * Internal implementation of "COUNT" aggregate function.
   */
  internal sealed class CountFunction : AggregateFunction
  {
    public CountFunction( bool isServerFunc) : base("COUNT", 11, isServerFunc) 
    {}

    public override Object Evaluate( Object[] args )
    {
        return 1;
     }
  }
}
