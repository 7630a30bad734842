/*
 * JSON_AVG turns its arguments into text, reads values from them through
 * SumFunction2.ReadJsonValues, and returns the mean of the non-null values as a double. It returns
 * null when there are none.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using EvdeFen;

namespace App.Messaging
{
	internal class JsonAvg : SqlFunctionBase
	{
		public JsonAvg() : base("JSON_AVG", 8, 1, 2)
		{}

		public override object Evaluate(object[] arguments)
		{
			CheckArgumentCount(arguments);
			string[] j = new string[arguments.Length];
			for (int i = 0; i < arguments.Length; i++)
			{
				object v = arguments[i];
				j[i] = Converter.ToStringValue(v, null);
			}
			IEnumerable vs = SumFunction2.ReadJsonValues(j);

			double x = 0;
			int cnt = 0;
			foreach (string v in vs)
			{
				// Null entries are neither summed nor counted. Example: "1", null, "2" gives 3 / 2
				// = 1.5.
				if (v != null)
				{
					cnt++;
					try
					{
						x += StringUtil.ParseDouble(v, 0d);
					}
					catch (Exception e)
					{
						// A parse exception is reported as NotNumeric, quoting the value.
						throw ErrorMessages.CreateException("Function", ErrorMessages.Format(ErrorMessages.NotNumeric, new object[]{ v }));
					}
				}
			}
			
			if (cnt == 0) return null;

			return x/cnt;
		}
	}
}
