/*
 * INDEXOF passes the first argument, the second and an optional third to the shared searcher's el
 * method as text. It reads the returned text as an int, or -1 if that fails. A null first or
 * second argument returns null.
 */
using System;
using EvdeFen;

namespace App.Messaging
{
	internal class IndexOf : SqlFunctionBase
	{
		/// <summary>
		/// Static, so one instance serves every IndexOf object.
		/// </summary>
		private static StringSearcher searcher = new StringSearcher();

		public IndexOf() : base("INDEXOF", 11, 2, 3)
		{}

		public override object Evaluate(object[] arguments)
		{
			CheckArgumentCount(arguments);
			if (IsNullValue(arguments[0]) || IsNullValue(arguments[1])) return null;

			string x;
			if (arguments.Length == 2)
			{
				x = searcher.el(Converter.ToStringValue(arguments[0], null), 
					   new string[] { Converter.ToStringValue(arguments[1], null) });
			}
			else
			{
				x = searcher.el(Converter.ToStringValue(arguments[0], null), 
					   new string[] { Converter.ToStringValue(arguments[1], null),
					   Converter.ToStringValue(arguments[2], null) });
			}
			return Converter.ToInt32(x, -1);

		}
	}
}
