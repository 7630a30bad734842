/*
 * Serves DAYOFMONTH by handing every call to a private DayFunction, so it shares that function's
 * argument checks, null handling and result.
 */
using EvdeFen;

namespace App.Messaging
{
	internal class DayOfMonthFunction : SqlFunctionBase
	{
		private DayFunction dayFunction;

		public DayOfMonthFunction() : base("DAYOFMONTH", 11, 1, 1)
		{
			// One DAY instance is created per DAYOFMONTH instance and reused for each Evaluate
			// call.
			dayFunction = new DayFunction();
		}

		public override object Evaluate(object[] args)
		{
			return dayFunction.Evaluate(args);
		}
	}
}
