/*
 * Four sealed AggregateFunction subclasses for SUM, AVG, MIN and MAX, each passing its name, -99
 * and the distinct flag to the base constructor. Each Evaluate looks only at the first argument:
 * SUM, MIN and MAX return it unchanged, while AVG converts it to a double.
 */
namespace Aggregates
{
	/// <summary>
	/// The SUM function.
	/// </summary>
	internal sealed class SumAggregate : AggregateFunction
    {

        public SumAggregate(bool distinct)
            : base("SUM", -99, distinct)
        {
        }

        public override object Evaluate(object[] args)
        {
            // A null or empty args array yields null rather than zero.
            return (args != null && args.Length > 0) ? args[0] : null;
        }

    }
}

namespace Aggregates
{
	/// <summary>
	/// The AVG function.
	/// </summary>
	internal sealed class AverageAggregate : AggregateFunction
	{

		public AverageAggregate(bool distinct)
			: base("AVG", -99, distinct)
		{
		}

		public override object Evaluate(object[] args)
		{
			// With null or empty args this returns a boxed int 0, not a double, so the result's
			// runtime type differs between the two cases.
			return (args != null && args.Length > 0) ? (object)ValueConverter.Default.ToDouble(args[0], 0d) : (object)0;
		}

	}
}

namespace Aggregates
{
	/// <summary>
	/// The MIN function.
	/// </summary>
	internal sealed class MinAggregate : AggregateFunction
	{

		public MinAggregate(bool distinct)
			: base("MIN", -99, distinct)
		{
		}

		public override object Evaluate(object[] args)
		{
			return (args != null && args.Length > 0) ? args[0] : null;
		}

	}
}

namespace Aggregates
{
	/// <summary>
	/// The MAX function.
	/// </summary>
	internal sealed class MaxAggregate : AggregateFunction
	{

		public MaxAggregate(bool distinct)
			: base("MAX", -99, distinct)
		{
		}

		public override object Evaluate(object[] args)
		{
			return (args != null && args.Length > 0) ? args[0] : null;
		}

	}
}
