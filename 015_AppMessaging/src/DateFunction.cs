using System;
using EvdeFen.Sql;

namespace App.Messaging
{
	internal class DateFunction : SqlFunctionBase
	{
		public DateFunction()
			: base("DATE", 5, 1, 1)
		{
		}

		public override object Evaluate(object[] args)
		{
			CheckArgumentCount(args);
			DateValue date = ((args[0] is DateValue) ? ((DateValue)args[0]) : Converter.ToDateValue(args[0], new DateValue()));
			date = new DateValue(date.GetYear(), date.GetMonth(), date.GetDay());
			return date;
		}
	}
}
