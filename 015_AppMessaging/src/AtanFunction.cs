/*
 * Implements ATAN: null gives null; otherwise the argument is converted to double and its
 * arctangent in radians is returned.
 */
using System;
using EvdeFen.Sql;

namespace App.Messaging
{
	internal class AtanFunction : SqlFunctionBase
	{
		public AtanFunction()
			: base("ATAN", 8, 1, 1)
		{
		}

		public override object Evaluate(object[] args)
		{
			CheckArgumentCount(args);
			if (IsNullValue(args[0]))
			{
				return null;
			}
			return Math.Atan(Converter.ToDouble(args[0], 0.0));
		}
	}
}
