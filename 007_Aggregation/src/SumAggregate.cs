/*
 * Defines the SUM, AVG, MIN and MAX aggregates, each passing its name, -99 and its distinct flag
 * to the base constructor. Each Evaluate reads only the first array element: SUM, MIN and MAX
 * return it unchanged, while AVG converts it.
 */
using System;

namespace Aggregation
{
	internal sealed class SumAggregate : AggregateFunction
		{
			public SumAggregate(Boolean distinct) : base("SUM", -99, distinct)
			{}
			
			public override Object Evaluate(Object[] values)
			{
				if ((values == null || !(values.Length > 0)))
				{
					return null;
				}
				return values[0];
			}
		}
		
		internal sealed class AverageAggregate : AggregateFunction
		{
			public AverageAggregate(Boolean distinct) : base("AVG", -99, distinct)
			{}
			
			public override Object Evaluate(Object[] values)
			{
				if ((values == null || !(values.Length > 0)))
				{
					// A null or empty array yields the boxed integer 0 here, whereas the other
					// three aggregates return null.
					return 0;
				}
				return NumericConversion.G.K(values[0], 0d);
			}
		}
		
		internal sealed class MinAggregate : AggregateFunction
		{
			public MinAggregate(Boolean distinct) : base("MIN", -99, distinct)
			{}
			
			public override Object Evaluate(Object[] values)
			{
				if ((values == null || !(values.Length > 0)))
				{
					return null;
				}
				return values[0];
			}
		}
		
		internal sealed class MaxAggregate : AggregateFunction
		{
			public MaxAggregate(Boolean distinct) : base("MAX", -99, distinct)
			{}
			
			public override Object Evaluate(Object[] values)
			{
				if ((values == null || !(values.Length > 0)))
				{
					return null;
				}
				return values[0];
			}
		}
}
