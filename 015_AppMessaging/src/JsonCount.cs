/*
 * JSON_COUNT turns its arguments into text, reads values from them through
 * SumFunction2.ReadJsonValues, and returns how many of them are non-null.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using EvdeFen;

namespace App.Messaging
{
	internal class JsonCount : SqlFunctionBase
	{
		public JsonCount() : base("JSON_COUNT", 11, 1, 2)
		{}

		public override object Evaluate(object[] arguments)
		{
			CheckArgumentCount(arguments);
			string[] j = new string[arguments.Length];
			for (int i = 0; i < arguments.Length; i++)
			{
				object v = arguments[i];
				// This conversion falls back to "", where JsonAvg and JsonMax fall back to null.
				j[i] = Converter.ToStringValue(v, "");
			}

			// No arguments returns null before any JSON is read.
			if (j.Length < 1) return null;
			if (j[0] == null) return null;

			IEnumerable vs = SumFunction2.ReadJsonValues(j);
			int cnt = 0;
			// Example: values "a", null, "b" count as 2.
			foreach (object v in vs)
			{
				if (v != null)
				{
					cnt++;
				}
			}
			return cnt;
		}
	}
}
