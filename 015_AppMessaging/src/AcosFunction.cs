/*
 * Implements ACOS: null gives null, and so does any value outside [-1, 1], where Math.Acos would
 * give NaN; the argument is read as a float before the range test.
 */
using System;
using EvdeFen.Sql;

namespace App.Messaging
{
	internal class AcosFunction : SqlFunctionBase
	{
		public AcosFunction()
			: base("ACOS", 8, 1, 1)
		{
		}

		public override object Evaluate(object[] args)
		{
			CheckArgumentCount(args);
			if (IsNullValue(args[0]))
			{
				return null;
			}
			float value = Converter.ToSingle(args[0], -2f);
			if (-1f > value || value > 1f)
			{
				return null;
			}
			return Math.Acos(value);
		}
	}
}
