using System;
using EvdeFen;

namespace App.Messaging
{
	internal class IndexOf : SqlFunctionBase
	{
		/// <summary>
		/// One searcher is shared by every IndexOf instance.
		/// </summary>
		private static StringSearcher searcher = new StringSearcher();

		public IndexOf() : base("INDEXOF", 11, 2, 3)
		{}

		public override object Evaluate(object[] arguments)
		{
			CheckArgumentCount(arguments);
			if (IsNullValue(arguments[0]) || IsNullValue(arguments[1])) return null;

			string x;
			// An optional third argument goes to the searcher together with the second in a single
			// array.
			if (arguments.Length == 2)
			{
				x = searcher.el(Converter.i(arguments[0], null), 
					   new string[] { Converter.i(arguments[1], null) });
			}
			else
			{
				x = searcher.el(Converter.i(arguments[0], null), 
					   new string[] { Converter.i(arguments[1], null),
					   Converter.i(arguments[2], null) });
			}
			return Converter.u(x, -1);

		}
	}
}
