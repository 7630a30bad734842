/*
 * Implements CONTAINS as a substring test that returns 1 when the second argument's string occurs
 * in the first and 0 otherwise. A null first argument returns the bool false instead of an int. A
 * null second argument throws.
 */
using EvdeFen.Sql;

namespace App.Messaging
{
	internal class ContainsFunction : SqlFunctionBase
	{
		public ContainsFunction()
			: base("CONTAINS", 11, 1, 3)
		{
		}

		public override object Evaluate(object[] args)
		{
			CheckArgumentCount(args);
			if (IsNullValue(args[0]))
			{
				return false;
			}
			if (IsNullValue(args[1]))
			{
				throw ErrorMessages.CreateException("Function", ErrorMessages.Format("The parameter is not a valid value."), System.Array.Empty<object>());
			}
			int found;
			if (Converter.ToStringValue(args[0], null).IndexOf(Converter.ToStringValue(args[1], null)) < 0)
			{
				found = 0;
			}
			else
			{
				found = 1;
			}
			return found;
		}
	}
}
