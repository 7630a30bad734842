/*
 * Implements ABS: a null argument gives null, otherwise the argument is converted to double and
 * its absolute value returned.
 */
using System;
using EvdeFen.Sql;

namespace App.Messaging
{
	internal class AbsFunction : SqlFunctionBase
	{
		public AbsFunction()
			: base("ABS", 8, 1, 1)
		{
		}

		public override object Evaluate(object[] args)
		{
			CheckArgumentCount(args);
			if (IsNullValue(args[0]))
			{
				return null;
			}
			return Math.Abs(Converter.ToDouble(args[0], 0.0));
		}
	}
}
