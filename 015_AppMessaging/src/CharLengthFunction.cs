/*
 * Implements CHAR_LENGTH: a string argument returns its character count; any other value, null
 * included, is passed to a new ByteLengthFunction.
 */
using EvdeFen.Sql;

namespace App.Messaging
{
	internal class CharLengthFunction : SqlFunctionBase
	{
		public CharLengthFunction()
			: base("CHAR_LENGTH", 11, 1, 1)
		{
		}

		public override object Evaluate(object[] args)
		{
			CheckArgumentCount(args);
			if (args[0] is string)
			{
				return ((string)args[0]).Length;
			}
			return new ByteLengthFunction().Evaluate(args);
		}
	}
}
