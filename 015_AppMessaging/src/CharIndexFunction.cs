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
			string position = ((args.Length != 2) ? searcher.el(Converter.i(args[1], null), new string[] { Converter.i(args[0], null), Converter.i(args[2], null) }) : searcher.el(Converter.i(args[1], null), new string[] { Converter.i(args[0], null) }));
			return Converter.u(position, -1);
		}
	}
}
