/*
 * Registers the name ATAN2 and forwards every call, argument check included, to a private ATN2
 * implementation.
 */
using EvdeFen.Sql;

namespace App.Messaging
{
	internal class Atan2AliasFunction : SqlFunctionBase
	{
		private Atan2Function atan2;

		public Atan2AliasFunction()
			: base("ATAN2", 8, 2, 2)
		{
			atan2 = new Atan2Function();
		}

		public override object Evaluate(object[] args)
		{
			return atan2.Evaluate(args);
		}
	}
}
