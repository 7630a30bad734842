/*
 * HEX returns uppercase hexadecimal text. Values of type long, int and double pass through
 * Converter.ToInt64 and a base-16 conversion, while strings are encoded char by char. Null gives
 * "NULL" after the final ToUpper, and other types raise InvalidParameterValue.
 */
using System;
using EvdeFen;

namespace App.Messaging
{
	internal class Hex : SqlFunctionBase
	{
		public Hex() : base("HEX", 16, 1, 1)
		{}

		public override object Evaluate(object[] arguments)
		{
			CheckArgumentCount(arguments);
			string result = "";
			if (IsNullValue(arguments[0]))
			{
				result = "null";
			}
			else if (arguments[0] is long || arguments[0] is int || arguments[0] is double)
			{
				// Convert.ToString(long, 16) writes negatives in two's complement, so -1 becomes
				// sixteen f characters, uppercased afterwards.
				result = Convert.ToString(Converter.ToInt64(arguments[0], 0),16);
			}
			else if (arguments[0] is string)
			{
				string value = Converter.ToStringValue(arguments[0], null);
				for (int i = 0; i < value.Length; i++)
				{
					int v = (int)value[i];
					// Each UTF-16 code unit is written with {0:X} and no fixed width. 'A' (65)
					// becomes "41", but a tab (9) becomes a single "9". "AB" yields "4142".
					result += String.Format("{0:X}", v);
				}
			}
			else
			{
				throw ErrorMessages.CreateException("Function", ErrorMessages.Format(ErrorMessages.InvalidParameterValue), new object[] { });
			}
			return result.ToUpper();
		}
	}
}
