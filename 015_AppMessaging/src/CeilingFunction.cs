/*
 * Implements CEILING by rounding the double form up and converting it to Int32, so 2.1 gives 3 and
 * -2.1 gives -2; null gives null.
 */
using System;
using EvdeFen.Sql;

namespace App.Messaging
{
	internal class CeilingFunction : SqlFunctionBase
	{
		public CeilingFunction()
			: base("CEILING", 11, 1, 255)
		{
		}

		public override object Evaluate(object[] args)
		{
			CheckArgumentCount(args);
			if (IsNullValue(args[0]))
			{
				return null;
			}
			return Converter.ToInt32(Math.Ceiling(Converter.ToDouble(args[0], 0.0)), 0);
		}
	}
}
