/*
 * Truncates a date-time to the start of a named unit, from millennium down to second, and returns
 * a new MIRORELDateTime. A static table maps unit names to case numbers that Evaluate switches on.
 * Evaluate checks the arguments and rejects a null or empty unit. It returns null for a null date,
 * reads an optional week-start name, converts the date and builds the truncated value from its
 * fields. Only the WEEK case uses the week-start setting.
 */
using System;
using MelmeTro.core;

namespace EvdeFen.Functions
{
	internal class DATE_TRUNC2 : DbFunction
	{
		/// <summary>
		/// Upper-case unit names mapped to switch case numbers. DAY, DD and J share 7, so they
		/// truncate the same way. The static constructor fills it once, and afterwards it is only
		/// read.
		/// </summary>
		private static MelmeTro.core.j2cs.JavaHashtable Units;

		static DATE_TRUNC2()
		{
			DATE_TRUNC2.Units = new MelmeTro.core.j2cs.JavaHashtable();
			DATE_TRUNC2.Units.Put("MILLENNIUM", 0);
			DATE_TRUNC2.Units.Put("CENTURY", 1);
			DATE_TRUNC2.Units.Put("DECADE", 2);
			DATE_TRUNC2.Units.Put("YEAR", 3);
			DATE_TRUNC2.Units.Put("MONTH", 4);
			DATE_TRUNC2.Units.Put("QUARTER", 5);
			DATE_TRUNC2.Units.Put("WEEK", 6);
			DATE_TRUNC2.Units.Put("DAY", 7);
			DATE_TRUNC2.Units.Put("DD", 7);
			DATE_TRUNC2.Units.Put("J", 7);
			DATE_TRUNC2.Units.Put("HOUR", 8);
			DATE_TRUNC2.Units.Put("MINUTE", 9);
			DATE_TRUNC2.Units.Put("SECOND", 10);
		}

		public DATE_TRUNC2() : base("DATE_TRUNC2", 6, 2, 3)
		{
		}

		public override object Evaluate(object[] parameters)
		{
			object value;
			object value1;
			this.CheckParameters(parameters);
			// A unit that is null or converts to an empty string counts as missing and is rejected
			// before the date is examined, so an empty unit throws even when the date is null.
			bool empty = (this.IsNullParameter(parameters[0]) ? true : (DbFunction.Converter.GetValueAsString(parameters[0], null).Length > 0 ? false : true));
			if (empty)
			{
				throw FunctionExceptions.Exception("NULL_DISTANCE_UNIT", FunctionExceptions.LocalizedMessage("ErrUnitNotFound", new object[0]), new object[0]);
			}
			else if (!this.IsNullParameter(parameters[1]))
			{
				value = null;
				// Week-start day, 0 for SUNDAYWEEK up to 6 for SATURDAYWEEK, with names compared
				// ignoring case. An absent, null or unrecognised third argument leaves it at 0.
				int num = 0;
				if (parameters.Length > 2)
				{
					if (!this.IsNullParameter(parameters[2]))
					{
						string weekStart = DbFunction.Converter.GetValueAsString(parameters[2], null);
						if (MelmeTro.core.Utilities.EqualIgnoreCase(weekStart, "SUNDAYWEEK"))
						{
							num = 0;
						}
						else if (MelmeTro.core.Utilities.EqualIgnoreCase(weekStart, "MONDAYWEEK"))
						{
							num = 1;
						}
						else if (MelmeTro.core.Utilities.EqualIgnoreCase(weekStart, "TUESDAYWEEK"))
						{
							num = 2;
						}
						else if (MelmeTro.core.Utilities.EqualIgnoreCase(weekStart, "WEDNESDAYWEEK"))
						{
							num = 3;
						}
						else if (MelmeTro.core.Utilities.EqualIgnoreCase(weekStart, "THURSDAYWEEK"))
						{
							num = 4;
						}
						else if (MelmeTro.core.Utilities.EqualIgnoreCase(weekStart, "FRIDAYWEEK"))
						{
							num = 5;
						}
						else if (MelmeTro.core.Utilities.EqualIgnoreCase(weekStart, "SATURDAYWEEK"))
						{
							num = 6;
						}
					}
				}
				object valueAsString = DbFunction.Converter.GetValueAsMIRORELDateTime(parameters[1], new MelmeTro.core.MIRORELDateTime());
				int item = -1;
				// Upper-casing the unit makes the lookup case-insensitive, because every key is
				// stored in upper case. A name not in the table throws the same error as an empty
				// unit.
				string obj = DbFunction.Converter.GetValueAsString(parameters[0], null).ToUpper();
				if (!DATE_TRUNC2.Units.ContainsKey(obj))
				{
					throw FunctionExceptions.Exception("NULL_DISTANCE_UNIT", FunctionExceptions.LocalizedMessage("ErrUnitNotFound", new object[0]), new object[0]);
				}
				else
				{
					item = (int)DATE_TRUNC2.Units.Get(obj.ToUpper());
					switch (item)
					{
						case 0:
						{
							// Integer division drops the lower digits: 1987 gives
							// 1000*(1987/1000)=1000, so the result is 1 January 1000. Century and
							// decade work the same way with 100 and 10, giving 1900 and 1980.
							int year = 1000 * (((valueAsString as MelmeTro.core.MIRORELDateTime)).GetYear() / 1000);
							value = new MelmeTro.core.MIRORELDateTime(year, 1, 1);
							break;
						}
						case 1:
						{
							int year1 = 100 * (((valueAsString as MelmeTro.core.MIRORELDateTime)).GetYear() / 100);
							value = new MelmeTro.core.MIRORELDateTime(year1, 1, 1);
							break;
						}
						case 2:
						{
							int year2 = 10 * (((valueAsString as MelmeTro.core.MIRORELDateTime)).GetYear() / 10);
							value = new MelmeTro.core.MIRORELDateTime(year2, 1, 1);
							break;
						}
						case 3:
						{
							value = new MelmeTro.core.MIRORELDateTime(((valueAsString as MelmeTro.core.MIRORELDateTime)).GetYear(), 1, 1);
							break;
						}
						case 4:
						{
							value = new MelmeTro.core.MIRORELDateTime(((valueAsString as MelmeTro.core.MIRORELDateTime)).GetYear(), ((valueAsString as MelmeTro.core.MIRORELDateTime)).GetMonth(), 1);
							break;
						}
						case 5:
						{
							// Zero-based quarter index from the month: August (8) gives (8-1)/3=2,
							// so the quarter starts in month 2*3+1=7, July.
							int num1 = (((valueAsString as MelmeTro.core.MIRORELDateTime)).GetMonth() - 1) / 3;
							value = new MelmeTro.core.MIRORELDateTime(((valueAsString as MelmeTro.core.MIRORELDateTime)).GetYear(), num1 * 3 + 1, 1);
							break;
						}
						case 6:
						{
							int dayOfWeek = ((valueAsString as MelmeTro.core.MIRORELDateTime)).GetDayOfWeek();
							int num2 = 0;
							// Days to step back to the latest week start, which is dayOfWeek minus
							// num wrapped into 0..6. Day 3 with start 1 gives 2, day 0 with start
							// 1 gives 0-1+7=6, and equal values give 0 and keep the date.
							if (dayOfWeek > num)
							{
								num2 = dayOfWeek - num;
							}
							else if (dayOfWeek < num)
							{
								num2 = dayOfWeek - num + 7;
							}
							// Only year, month and day are copied, so the time of day is dropped
							// before the result is moved back num2 days.
							value1 = new MelmeTro.core.MIRORELDateTime(((valueAsString as MelmeTro.core.MIRORELDateTime)).GetYear(), ((valueAsString as MelmeTro.core.MIRORELDateTime)).GetMonth(), ((valueAsString as MelmeTro.core.MIRORELDateTime)).GetDay());
							((MelmeTro.core.MIRORELDateTime)value1).AddDays(-num2);
							value = (MelmeTro.core.MIRORELDateTime)value1;
							break;
						}
						case 7:
						{
							value = new MelmeTro.core.MIRORELDateTime(((valueAsString as MelmeTro.core.MIRORELDateTime)).GetYear(), ((valueAsString as MelmeTro.core.MIRORELDateTime)).GetMonth(), ((valueAsString as MelmeTro.core.MIRORELDateTime)).GetDay());
							break;
						}
						case 8:
						{
							value = new MelmeTro.core.MIRORELDateTime(((valueAsString as MelmeTro.core.MIRORELDateTime)).GetYear(), ((valueAsString as MelmeTro.core.MIRORELDateTime)).GetMonth(), ((valueAsString as MelmeTro.core.MIRORELDateTime)).GetDay(), ((valueAsString as MelmeTro.core.MIRORELDateTime)).GetHour(), 0, 0);
							break;
						}
						case 9:
						{
							value = new MelmeTro.core.MIRORELDateTime(((valueAsString as MelmeTro.core.MIRORELDateTime)).GetYear(), ((valueAsString as MelmeTro.core.MIRORELDateTime)).GetMonth(), ((valueAsString as MelmeTro.core.MIRORELDateTime)).GetDay(), ((valueAsString as MelmeTro.core.MIRORELDateTime)).GetHour(), ((valueAsString as MelmeTro.core.MIRORELDateTime)).GetMinute(), 0);
							break;
						}
						case 10:
						{
							value = new MelmeTro.core.MIRORELDateTime(((valueAsString as MelmeTro.core.MIRORELDateTime)).GetYear(), ((valueAsString as MelmeTro.core.MIRORELDateTime)).GetMonth(), ((valueAsString as MelmeTro.core.MIRORELDateTime)).GetDay(), ((valueAsString as MelmeTro.core.MIRORELDateTime)).GetHour(), ((valueAsString as MelmeTro.core.MIRORELDateTime)).GetMinute(), ((valueAsString as MelmeTro.core.MIRORELDateTime)).GetSecond());
							break;
						}
						default:
						{
							throw FunctionExceptions.Exception("NULL_DISTANCE_UNIT", FunctionExceptions.LocalizedMessage("ErrUnitNotFound", new object[0]), new object[0]);
						}
					}
				}
				return value;
			}
			else
			{
				// A null date yields null rather than an error, but only after the unit has passed
				// the emptiness check.
				value = null;
			}
			return value;
		}
	}
}
