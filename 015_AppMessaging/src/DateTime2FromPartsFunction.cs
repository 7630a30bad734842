/*
 * Builds a DateValue for a DATETIME2FROMPARTS call from eight arguments: year, month, day, hour,
 * minute, second, a fraction and its precision. Each argument is converted separately, so a
 * failure reports which component was bad. The fraction is reshaped to the requested number of
 * digits, only its first three digits are kept, and those are added to the date as milliseconds.
 */
using System;

using EvdeFen;

namespace App.Messaging
{
	internal class DateTime2FromPartsFunction : SqlFunctionBase
	{
		/// <summary>
		/// Exactly eight arguments are allowed, and CheckArgumentCount has a dedicated message for
		/// that count.
		/// </summary>
		public DateTime2FromPartsFunction() : base("DATETIME2FROMPARTS", 6, 8, 8)
		{
		}

		public override object Evaluate(object[] args)
		{
			CheckArgumentCount(args);
			int year;
			try
			{
				year = Converter.ToInt32(args[0], 0);
			}
			catch (Exception)
			{
				throw ErrorMessages.CreateException("Function", ErrorMessages.Format("Year is not a valid value.", new object[0] { }), new object[0] { });
			}
			int month;
			try
			{
				month = Converter.ToInt32(args[1], 0);
			}
			catch (Exception)
			{
				throw ErrorMessages.CreateException("Function", ErrorMessages.Format("Month is not a valid value.", new object[0] { }), new object[0] { });
			}
			int day;
			try
			{
				day = Converter.ToInt32(args[2], 0);
			}
			catch (Exception)
			{
				throw ErrorMessages.CreateException("Function", ErrorMessages.Format("Day is not a valid value.", new object[0] { }), new object[0] { });
			}
			int hour;
			try
			{
				hour = Converter.ToInt32(args[3], 0);
			}
			catch (Exception)
			{
				throw ErrorMessages.CreateException("Function", ErrorMessages.Format("Hour is not a valid value.", new object[0] { }), new object[0] { });
			}
			int min;
			try
			{
				min = Converter.ToInt32(args[4], 0);
			}
			catch (Exception)
			{
				throw ErrorMessages.CreateException("Function", ErrorMessages.Format("Minutes is not a valid value.", new object[0] { }), new object[0] { });
			}
			int sec;
			try
			{
				sec = Converter.ToInt32(args[5], 0);
			}
			catch (Exception)
			{
				throw ErrorMessages.CreateException("Function", ErrorMessages.Format("Seconds is not a valid value.", new object[0] { }), new object[0] { });
			}

			int fractions;
			try
			{
				fractions = Converter.ToInt32(args[6], 0);
			}
			catch (Exception)
			{
				throw ErrorMessages.CreateException("Function", ErrorMessages.Format("Fraction is not valid.", new object[0] { }), new object[0] { });
			}
			int nanoseconds;
			try
			{
				nanoseconds = Converter.ToInt32(args[7], 0);
			}
			catch (Exception)
			{
				throw ErrorMessages.CreateException("Function", ErrorMessages.Format("Precision parameter is not valid.", new object[0] { }), new object[0] { });
			}

			// No range checks happen here. Out-of-range components go to the DateValue constructor
			// unchanged.
			DateValue dt = new DateValue(year, month, day, hour, min, sec);
			// Zero-pads the fraction on the left up to the precision, or truncates it to that many
			// digits. Example: fraction 5 with precision 3 gives "005", which is 5 ms. Fraction
			// 1234 with precision 2 gives "12".
			string val = fractions + "";
			if (nanoseconds > val.Length)
			{
				for (int i = nanoseconds - val.Length; i > 0; i--)
				{
					val = "0" + val;
				}
			}
			else if (nanoseconds <= 0)
			{
				val = "";
			}
			else
			{
				val = StringHelper.Substring(val, 0, nanoseconds);
			}
			// val holds the digits after the decimal point; its first three are the milliseconds.
			val = StringHelper.Substring(val + "000", 0, 3);
			long nanosec = 0;
			// If the conversion fails, 0 ms is added.
			try
			{
				nanosec = Converter.ToInt32(val, 0);
			}
			catch (Exception)
			{
			}
			dt.AddLongMilliseconds(nanosec);

			return dt;
		}
	}
}
