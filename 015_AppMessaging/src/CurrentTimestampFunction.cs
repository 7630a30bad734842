/*
 * Implements CURRENT_TIMESTAMP by returning DateValue.Now() unchanged, time of day included.
 */
using EvdeFen.Sql;

namespace App.Messaging
{
	internal class CurrentTimestampFunction : SqlFunctionBase
	{
		public CurrentTimestampFunction()
			: base("CURRENT_TIMESTAMP", 6, 0, 0)
		{
		}

		public override object Evaluate(object[] args)
		{
			CheckArgumentCount(args);
			return DateValue.Now();
		}
	}
}
