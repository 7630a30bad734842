/*
 * Returns the last day of a month for an EOMONTH call. The month is the start date's month,
 * optionally shifted by a whole number of months. A null start date returns null, empty or
 * unparsable start text throws, and the month offset defaults to 0 when omitted or empty.
 */
using System;
using EvdeFen;

namespace App.Messaging
{
	internal class EomonthFunction : SqlFunctionBase
	{
		public EomonthFunction() : base("EOMONTH", 5, 1, 2)
		{
		}

		public override object Evaluate(object[] args)
		{
			CheckArgumentCount(args);
			if (IsNullValue(args[0]))
			{
				return null;
			}

			// The start date is taken through its string form and then converted to a DateValue.
			string val = Converter.ToStringValue(args[0], null);
			string val2 = "";
			if (args.Length > 1)
			{
				val2 = Converter.ToStringValue(args[1], null);
			}

			DateValue dat;
			int monthstoadd = 0;

			if (val != null && val.Length > 0)
			{
				try
				{
					dat = Converter.ToDateValue(val, new DateValue(0L));
				}
				catch (Exception)
				{
					throw ErrorMessages.CreateException("Function", ErrorMessages.Format("The value for start_date is not a valid date.", new object[0] { }), new object[0] { });
				}
			}
			else
			{
				throw ErrorMessages.CreateException("Function", ErrorMessages.Format("The value for start_date is not a valid date.", new object[0] { }), new object[0] { });
			}
			if (val2 != null && val2.Length > 0)
			{
				try
				{
					// The month offset may be negative. For example, -1 selects the month before
					// the start date.
					monthstoadd = Converter.ToInt32(val2, 0);
				}
				catch (Exception)
				{
					throw ErrorMessages.CreateException("Function", ErrorMessages.Format("The value for month_to_add must be an integer.", new object[0] { }), new object[0] { });
				}
			}

			// Advances one month past the target month, then steps back one day from that month's
			// first day. Example: 2024-01-15 with offset 0 moves to February, then February 1,
			// then January 31. Only the year and month are read after AddMonths, so whatever day
			// AddMonths lands on does not matter.
			dat.AddMonths(monthstoadd + 1);

			DateValue dat2 = new DateValue(dat.GetYear(), dat.GetMonth(), 1);
			dat2.AddDays(-1);
			return dat2;
		}
	}
}
