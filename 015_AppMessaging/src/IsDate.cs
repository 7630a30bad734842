/*
 * ISDATE reports whether text parses as a date. With a non-empty second argument it uses
 * DateValue.ParseExact, otherwise DateValue.Parse. Null or empty input yields 0, a parse exception
 * yields 0, and success yields 1.
 */
using System;
using EvdeFen;

namespace App.Messaging
{
	internal class IsDate : SqlFunctionBase
	{
		public IsDate() : base("ISDATE", 11, 1, 2)
		{}

		public override object Evaluate(object[] arguments)
		{
			CheckArgumentCount(arguments);
			if (IsNullValue(arguments[0])) return "0";

			string v = Converter.ToStringValue(arguments[0], null);
			string format = "";
			if (arguments.Length > 1)
			{
				format = Converter.ToStringValue(arguments[1], null);
			}

			if (v == null || v.Length <= 0) return "0";
			
			int temp = 0;
			// Any exception type counts as not a date.
			try
			{
				if (format != null && format.Length > 0)
				{
					DateValue.ParseExact(v, format);
				}
				else
				{
					DateValue.Parse(v);
				}
				temp = 1;
			}
			catch (Exception e)
			{
				temp = 0;
			}

			return temp;
		}
	}
}
