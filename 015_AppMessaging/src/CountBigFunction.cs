/*
 * COUNT_BIG aggregate with fixed type 12, so Prepare skips inference; Evaluate always returns 1.
 */
using System;
using EvdeFen.Sql;

namespace App.Messaging {
  internal sealed class CountBigFunction : AggregateFunction
  {
    public CountBigFunction(bool isServerFunc) : base("COUNT_BIG", 12, isServerFunc) 
    {}

    public override Object Evaluate( Object[] args )
    {
        return 1;
     }
  }
}
