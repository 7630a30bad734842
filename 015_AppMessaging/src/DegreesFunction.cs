/*
 * Converts radians to degrees for a DEGREES call by multiplying by 180/π, so π gives 180. A null
 * argument gives null.
 */
using System;

using EvdeFen;

namespace App.Messaging
{
	internal class DegreesFunction : SqlFunctionBase
	{
		public DegreesFunction() : base("DEGREES", 8, 1, 1)
		{
		}

		public override object Evaluate(object[] args)
		{
			CheckArgumentCount(args);
			if (IsNullValue(args[0]))
			{
				return null;
			}
			return Converter.ToDouble(args[0], 0.0) * (180 / Math.PI);
		}
	}
}
