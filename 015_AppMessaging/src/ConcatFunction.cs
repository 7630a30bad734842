/*
 * Implements CONCAT by turning each argument into a string, with the empty string as fallback, and
 * joining them in order with no separator.
 */
using System;
using EvdeFen.Sql;

namespace App.Messaging
{
	internal class ConcatFunction : SqlFunctionBase
	{
		public ConcatFunction()
			: base("CONCAT", 16, 1, -1)
		{
		}

		public override object Evaluate(object[] args)
		{
			CheckArgumentCount(args);
			string[] array = new string[args.Length];
			for (int i = 0; i < args.Length; i++)
			{
				object value = args[i];
				array[i] = Converter.ToStringValue(value, "");
			}
			return StringUtil.Join("", array);
		}
	}
}
