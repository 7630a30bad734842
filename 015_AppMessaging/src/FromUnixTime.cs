/*
 * FROM_UNIXTIME turns a Unix timestamp into a DateValue counted from the Unix epoch in UTC; null
 * input gives null.
 */
using System;
using EvdeFen;

namespace App.Messaging
{
	internal class FromUnixTime : SqlFunctionBase
	{
		public FromUnixTime() : base("FROM_UNIXTIME", 6, 1, 2)
		{}

		public override object Evaluate(object[] arguments)
		{
			CheckArgumentCount(arguments);
			if (IsNullValue(arguments[0]))
			{
				return null;
			}
			long unix = Converter.ToInt64(arguments[0], -1);
			bool ms = true;
			if (arguments.Length > 1)
			{
				ms = Converter.ToBoolean(arguments[1], true);
			}

			// With ms true, the default, the input is read as seconds and scaled to milliseconds;
			// false reads it as milliseconds. Example: 90 becomes 90000 ms, one and a half minutes
			// past the epoch. A value that does not convert becomes -1 first.
			if (ms)
			{
				unix = unix * 1000;
			}

			return ToDateValue(unix);
		}

		private DateValue ToDateValue(long l)
		{
			try
			{
				DateTime utc = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
				return new DateValue(utc.AddMilliseconds(l));
			}
			catch (Exception e)
			{
				// AddMilliseconds throws ArgumentOutOfRangeException when the result leaves
				// DateTime's range, and that message is reported as a function error.
				throw ErrorMessages.CreateException("Function", e.Message);
			}
		}
	}
}
