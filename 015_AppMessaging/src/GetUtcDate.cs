/*
 * GETUTCDATE with no argument delegates to a fresh SysUtcDateTimeFunction. With one argument, it
 * converts a DateValue, or a string that DateValue.Parse accepts, to UTC.
 */
using System;
using EvdeFen;

namespace App.Messaging
{
	internal class GetUtcDate : SqlFunctionBase
	{
		public GetUtcDate() : base("GETUTCDATE", 6, 0, 1)
		{}

		public override object Evaluate(object[] arguments)
		{
			CheckArgumentCount(arguments);
			if (arguments != null && arguments.Length > 0)
			{
				object date = arguments[0];
				DateValue result = null;
				if (date is string)
				{
					try
					{
						result = DateValue.Parse((string)date);
					}
					catch(Exception e)
					{

					}
				}
				else if (date is DateValue)
				{
					result = (DateValue)date;
				}

				// A string that fails to parse, or an argument of any other type, falls through to
				// null rather than an error.
				if (result != null)
				{
					return result.ToUtc();
				}
			}
			else
			{
				SysUtcDateTimeFunction f = new SysUtcDateTimeFunction();
				return f.Evaluate(arguments);
			}
			return null;
		}
	}
}
