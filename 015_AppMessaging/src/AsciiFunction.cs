/*
 * Implements ASCII: null gives null, an empty string gives 0, and any other value gives the first
 * character of its string form as a char.
 */
using System;
using EvdeFen.Sql;

namespace App.Messaging
{
	internal class AsciiFunction : SqlFunctionBase
	{
		public AsciiFunction()
			: base("ASCII", 11, 1, 1)
		{
		}

		public override object Evaluate(object[] args)
		{
			CheckArgumentCount(args);
			if (IsNullValue(args[0]))
			{
				return null;
			}
			return (Converter.ToStringValue(args[0], "\0").Length <= 0) ? 0 : Converter.ToStringValue(args[0], "\0")[0];
		}
	}
}
