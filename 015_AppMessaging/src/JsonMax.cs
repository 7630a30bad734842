/*
 * JSON_MAX turns its arguments into text, reads values from them through
 * SumFunction2.ReadJsonValues, and returns the largest as a boxed double.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using EvdeFen;

namespace App.Messaging
{
	internal class JsonMax : SqlFunctionBase
	{
		public JsonMax() : base("JSON_MAX", 8, 1, 2)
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
			object x = null;
			
			foreach (string v in vs)
			{
				// Null and empty values are skipped. Example: "3", "", "7" gives 7.0.
				if (!StringUtil.IsNullOrEmpty(v))
				{
					try
					{
						double vv = Converter.ToDouble(v, 0d);
						// The first value seeds x, so inputs that are all negative still give
						// their maximum. Example: "-5", "-2" gives -2.
						if (x == null)
						{
							x = vv;
						}
						else if (vv > (double)x)
						{
							x = vv;
						}
					}
					catch (Exception e)
					{
						throw ErrorMessages.CreateException("Function", ErrorMessages.Format(ErrorMessages.NotNumeric, new object[]{ v }));
					}
				}
			}
			// Null when no value passes the IsNullOrEmpty check; otherwise the maximum as a boxed double.
			return x;
		}
	}
}
