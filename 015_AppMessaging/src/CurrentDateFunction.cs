/*
 * Implements CURRENT_DATE by reading the current DateValue and rebuilding it from year, month and
 * day only, which drops the time of day.
 */
using EvdeFen.Sql;

namespace App.Messaging
{
	internal class CurrentDateFunction : SqlFunctionBase
	{
		public CurrentDateFunction()
			: base("CURRENT_DATE", 5, 0, 0)
		{
		}

		public override object Evaluate(object[] args)
		{
			CheckArgumentCount(args);
			DateValue now = DateValue.Now();
			return new DateValue(now.GetYear(), now.GetMonth(), now.GetDay());
		}
	}
}
