/*
 * Computes e raised to the argument for an EXP call, or returns null when the argument is null.
 */
using System;

using EvdeFen;

namespace App.Messaging
{
	internal class ExpFunction : SqlFunctionBase
	{
		public ExpFunction() : base("EXP", 8, 1, 1)
		{
		}

		public override object Evaluate(object[] args)
		{
			CheckArgumentCount(args);
			if (IsNullValue(args[0]))
			{
				return null;
			}
			// The argument is narrowed to float before Math.Pow, so precision is limited to single
			// precision. For example, 0.1 is not exact as a float.
			float val = Converter.ToSingle(args[0], 1f);
			return Math.Pow(Math.E, val);
		}
	}
}
