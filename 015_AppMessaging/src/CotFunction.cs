/*
 * Implements COT as cos(x) / sin(x) in double arithmetic, so x = 0 gives infinity rather than an
 * exception; null gives null.
 */
using System;
using EvdeFen.Sql;

namespace App.Messaging
{
	internal class CotFunction : SqlFunctionBase
	{
		public CotFunction()
			: base("COT", 8, 1, 1)
		{
		}

		public override object Evaluate(object[] args)
		{
			CheckArgumentCount(args);
			if (IsNullValue(args[0]))
			{
				return null;
			}
			double angle = Converter.ToDouble(args[0], 0.0);
			return Math.Cos(angle) / Math.Sin(angle);
		}
	}
}
