/*
 * FLOOR rounds a number down and returns it through an int conversion; null input gives null.
 */
using System;
using EvdeFen;

namespace App.Messaging
{
	internal class Floor2 : SqlFunctionBase
	{
		public Floor2() : base("FLOOR", 11, 1, 1)
		{}

		public override object Evaluate(object[] arguments)
		{
			CheckArgumentCount(arguments);
			if (IsNullValue(arguments[0])) return null;

			double v = Converter.ToDouble(arguments[0], 0.0);
			// Example: Math.Floor turns -2.5 into -3.0 before the conversion.
			return Converter.ToInt32(Math.Floor(v), 0);
		}
	}
}
