/*
 * Implements CHARINDEX by passing the second argument, plus an array holding the first and the
 * optional third argument, to the el method of one StringSearcher shared by all instances. The
 * string that el returns is then converted to Int32. A null first or second argument gives null.
 */
using System;
using EvdeFen.Sql;

namespace App.Messaging
{
	internal class CharIndexFunction : SqlFunctionBase
	{
		private static StringSearcher searcher = new StringSearcher();

		public CharIndexFunction()
			: base("CHARINDEX", 11, 2, 3)
		{
		}

		public override object Evaluate(object[] args)
		{
			CheckArgumentCount(args);
			if (IsNullValue(args[0]) || IsNullValue(args[1]))
			{
				return null;
			}
			string position = ((args.Length != 2) ? searcher.el(Converter.ToStringValue(args[1], null), new string[] { Converter.ToStringValue(args[0], null), Converter.ToStringValue(args[2], null) }) : searcher.el(Converter.ToStringValue(args[1], null), new string[] { Converter.ToStringValue(args[0], null) }));
			return Converter.ToInt32(position, -1);
		}
	}
}
