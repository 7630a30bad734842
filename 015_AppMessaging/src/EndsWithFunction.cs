/*
 * Tests whether the first string ends with the second, ignoring case, and returns 1 or 0. A null
 * text argument returns the boolean false instead of 0, and a null suffix throws.
 */
using System;

using EvdeFen;

namespace App.Messaging
{
	internal class EndsWithFunction : SqlFunctionBase
	{
		public EndsWithFunction() : base("ENDSWITH", 11, 2, 2)
		{
		}

		public override object Evaluate(object[] args)
		{
			CheckArgumentCount(args);
			if (IsNullValue(args[0]))
			{
				return false;
			}
			else if (IsNullValue(args[1]))
			{
				throw ErrorMessages.CreateException("Function", ErrorMessages.Format("The parameter is not a valid value.", new object[0] { }), new object[0] { });
			}
			// Both sides are upper-cased with the current culture before the comparison, which is
			// what makes the match case-insensitive. An empty suffix always gives 1.
			string text = Converter.ToStringValue(args[0], "").ToUpper();
			string suffix = Converter.ToStringValue(args[1], "").ToUpper();

			return text.EndsWith(suffix) ? 1 : 0;
		}
	}
}
