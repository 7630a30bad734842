/*
 * GETDATE takes no arguments and returns whatever a fresh CurrentTimestampFunction evaluates to.
 */
using EvdeFen;

namespace App.Messaging
{
	internal class GetDate : SqlFunctionBase
	{
		public GetDate() : base("GETDATE", 6, 0, 0)
		{}

		public override object Evaluate(object[] arguments)
		{
			CheckArgumentCount(arguments);
			CurrentTimestampFunction f = new CurrentTimestampFunction();
			return f.Evaluate(arguments);
		}
	}
}
