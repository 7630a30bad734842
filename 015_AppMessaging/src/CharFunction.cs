/*
 * Implements CHAR: an integer code from 0 to 255 becomes a one-character string, e.g. 65 gives A;
 * null or any other code gives null.
 */
using EvdeFen.Sql;

namespace App.Messaging
{
	internal class CharFunction : SqlFunctionBase
	{
		public CharFunction()
			: base("CHAR", 16, 1, 1)
		{
		}

		public override object Evaluate(object[] args)
		{
			CheckArgumentCount(args);
			if (IsNullValue(args[0]))
			{
				return null;
			}
			int code = Converter.ToInt32(args[0], -1);
			if (code >= 0 && code <= 255)
			{
				return ((char)code).ToString() ?? "";
			}
			return null;
		}
	}
}
