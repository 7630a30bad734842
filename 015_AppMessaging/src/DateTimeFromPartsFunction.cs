/*
 * Builds a DateValue for a DATETIMEFROMPARTS call from seven integer arguments: year, month, day,
 * hour, minute, second and milliseconds. Each argument is converted in its own try block, so a
 * failure reports which component was invalid. No range checks happen here; the values go to the
 * DateValue constructor unchanged.
 */
using System;

using EvdeFen;

namespace App.Messaging
{
	internal class DateTimeFromPartsFunction : SqlFunctionBase
	{
		/// <summary>
		/// Exactly seven arguments are allowed. CheckArgumentCount rejects any other count before
		/// the conversions run.
		/// </summary>
		public DateTimeFromPartsFunction() : base("DATETIMEFROMPARTS", 6, 7, 7)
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

			int mill;
			try
			{
				// The milliseconds argument is passed through as given, with no scaling or digit
				// trimming, unlike the fraction handling in DATETIME2FROMPARTS.
				mill = Converter.ToInt32(args[6], 0);
			}
			catch (Exception)
			{
				throw ErrorMessages.CreateException("Function", ErrorMessages.Format("Milliseconds are not a valid value.", new object[0] { }), new object[0] { });
			}
			return new DateValue(year, month, day, hour, min, sec, mill);
		}
	}
}
