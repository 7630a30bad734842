using System;
using EvdeFen.Sql;

namespace App.Messaging
{
	internal class DateFromPartsFunction : SqlFunctionBase
	{
		public DateFromPartsFunction()
			: base("DATEFROMPARTS", 5, 3, 3)
		{
		}

		public override object Evaluate(object[] args)
		{
			CheckArgumentCount(args);
			if (IsNullValue(args[0]) || IsNullValue(args[1]) || IsNullValue(args[2]))
			{
				return null;
			}
			return new DateValue(Converter.ToInt32(args[0], 0), Converter.ToInt32(args[1], 0), Converter.ToInt32(args[2], 0));
		}
	}
}
