/*
 * Implements ATN2: if either argument is null the result is null; otherwise Math.Atan2 takes the
 * first argument as y and the second as x.
 */
using System;
using EvdeFen.Sql;

namespace App.Messaging
{
	internal class Atan2Function : SqlFunctionBase
	{
		public Atan2Function()
			: base("ATN2", 8, 2, 2)
		{
		}

		public override object Evaluate(object[] args)
		{
			CheckArgumentCount(args);
			if (IsNullValue(args[0]) || IsNullValue(args[1]))
			{
				return null;
			}
			return Math.Atan2(Converter.ToDouble(args[0], 0.0), Converter.ToDouble(args[1], 0.0));
		}
	}
}
