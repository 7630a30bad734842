/*
 * Implements SQL-style scalar functions as one class each: string search and concatenation, cosine
 * and cotangent, current date and time, and date arithmetic and date-part extraction. Each class
 * derives from SqlFunction and implements ElementFormatterBase. Describe returns a fixed XML
 * fragment listing the function's title, inputs and output, and Evaluate takes every argument as a
 * string and returns its result as a string. Evaluate first checks the argument count and throws
 * an exception built by ErrorMessages2.CreateException on a mismatch. It then parses text into
 * numbers or DateValue instances and either computes the result itself or hands the work to a
 * shared static helper. The date classes each build a static map from date-part names and
 * abbreviations to integer codes once, and Evaluate switches on the code it looks up.
 */
using System;
using System.Globalization;

namespace App.Messaging
{
	/// <summary>
	/// CHARINDEX: accepts two or three arguments and passes them, in a different order, to the
	/// shared StringSearcher.
	/// </summary>
	internal class CharIndexFunction2 : SqlFunction, ElementFormatterBase
	{
		#region ElementFormatterBase Members

		public string Describe()
		{
			// The metadata marks the first two inputs as required and the third as optional, which
			// matches the two-to-three range that Evaluate enforces.
			return "<mirorel:info title='CHARINDEX(expressionToFind ,expressionToSearch [,start_location ])' desc='Returns the starting position of the specified expression in the character string.'><ns prefix=SqlString         name=http://www.formatters.example/string /><input name='expressionToFind' desc='The character expression to find.' req=true/><input name='expressionToSearch' desc='The character expression, typically a column, to search.' req=true/><input name='start_location' desc='The optional character position to start searching for expressionToFind in expressionToSearch.'/><output desc='The starting position if found. Otherwise, returns -1.' xs:type='int'/></mirorel:info>";
		}

		public override string Evaluate(string[] args)
		{
			// Counts below two or above three are rejected before any element is read, so the
			// indexing below never goes out of range.
			if (args.Length < 2)
			{
				throw ErrorMessages2.CreateException(StringUtil.GetUpperName(this), "You must set at least two parameters.");
			}

			if (args.Length > 3)
			{
				throw ErrorMessages2.CreateException(StringUtil.GetUpperName(this), "You can set at most three parameters.");
			}

			if (args.Length == 2)
			{
				// The searched text, args[1], goes first. The array carries the text to find and,
				// in the three-argument form, the start location as its second element, still as a
				// string.
				return searcher.el(args[1], new string[] { args[0] });
			}

			return searcher.el(args[1], new string[] { args[0], args[2] });
		}
		#endregion
		/// <summary>
		/// Created once with the class and shared by every CharIndexFunction2 call.
		/// </summary>
		private static StringSearcher searcher = new StringSearcher();
	}

	/// <summary>
	/// CONCAT: joins all arguments with an empty separator.
	/// </summary>
	internal class ConcatFunction2 : SqlFunction, ElementFormatterBase
	{
		#region ElementFormatterBase Members
		public string Describe()
		{
			return "<mirorel:info title='CONCAT(string_value1, string_value2 [, string_valueN])' desc='Returns the string that is the concatenation of two or more string values.'><ns prefix=SqlString         name=http://www.formatters.example/string /><input name='string_value1' desc='The first string to be concatenated.' req=true/><input name='string_value2' desc='The second string to be concatenated.' req=true/><input name='*' desc='The optional additional strings to be concatenated.' /><output desc='The concatenated string.' /></mirorel:info>";
		}

		public override string Evaluate(string[] args)
		{
			// No count check is made here, so any number of arguments goes straight to
			// StringUtil.Join. That includes fewer than the two that Describe marks as required.
			return StringUtil.Join("", args);
		}
		#endregion
	}

	internal class ContainsFunction2 : SqlFunction, ElementFormatterBase
	{
		/// <summary>
		/// Created once and shared by all calls. Evaluate hands the whole test to it.
		/// </summary>
		private static ConditionEvaluator evaluator = new ConditionEvaluator();
		#region ElementFormatterBase Members

		public string Describe()
		{
			return "<mirorel:info title='CONTAINS(expressionToSearch, expressionToFind)' desc='Returns 1 if expressionToFind is found within expressionToSearch; otherwise, 0.'><ns prefix=SqlString         name=http://www.formatters.example/string /><input name='expressionToSearch' desc='The character expression, typically a column, to search.' req='true'/><input name='expressionToFind' desc='The character expression to find.' req='true'/><output desc='Returns 1 if expressionToFind is found within expressionToSearch; otherwise, 0.' xs:type='int'/></mirorel:info>";
		}

		public override string Evaluate(string[] args)
		{
			// Exactly two arguments are required. Unlike CHARINDEX, there is no optional start
			// position.
			if (args.Length != 2)
			{
				throw ErrorMessages2.CreateException(StringUtil.GetUpperName(this), "Two parameters are required.");
			}

			// The searched text comes first and the text to find second, in the same order as the
			// SQL signature. The literals "1" and "0" that follow are the two result strings that
			// Describe promises for found and not found.
			return evaluator.Format(args[0], new string[] { args[1], "1", "0" });
		}
		#endregion
	}

	/// <summary>
	/// COS: parses one argument as a double and returns its cosine, with the angle in radians.
	/// </summary>
	internal class CosFunction2 : SqlFunction, ElementFormatterBase
	{
		#region ElementFormatterBase Members

		public string Describe()
		{
			return "<mirorel:info title='COS ( float_expression )' desc='Returns the trigonometric cosine of the specified angle in radians in the specified expression.'><ns prefix=SqlMath        name=http://www.formatters.example/string /><input name='float_expression' desc='The float expression of the specified angle in radians.' required='true' /><output desc='The trigonometric cosine of the angle.' xs:type='double'/></mirorel:info>";
		}

		public override string Evaluate(string[] args)
		{
			// Only a missing argument is rejected. Any arguments after the first are ignored.
			if (args.Length < 1)
			{
				throw ErrorMessages2.CreateException("COS", "You must set one parameter.");
			}

			// The one-element array is the output slot for TryParseDouble, whose return value is
			// only a success flag. values[0] is read after the call.
			double[] values = new double[1];
			// On failure, ThrowCastToNumber receives the function name and the raw text for its
			// message.
			if (!NumericHelpers.TryParseDouble(args[0], values))
			{
				NumericHelpers.ThrowCastToNumber("COS", args[0]);
			}

			// string.Concat on a double calls its ToString, so the decimal separator in the result
			// follows the current thread culture.
			return string.Concat(Math.Cos(values[0]));
		}
		#endregion
	}

	/// <summary>
	/// COT: computes the cotangent of one double argument as cosine divided by sine.
	/// </summary>
	internal class CotFunction2 : SqlFunction, ElementFormatterBase
	{
		#region ElementFormatterBase Members

		public string Describe()
		{
			return "<mirorel:info title='COT ( float_expression )' desc='Returns the trigonometric cotangent of the angle in radians specified by float_expression.'><ns prefix=SqlMath        name=http://www.formatters.example/string /><input name='float_expression' desc='The float expression of the angle in radians.' required='true' /><output desc='Returns the trigonometric cotangent of the angle in radians.' xs:type='double'/></mirorel:info>";
		}

		public override string Evaluate(string[] args)
		{
			if (args.Length < 1)
			{
				throw ErrorMessages2.CreateException("COT", "You must set one parameter.");
			}

			double[] values = new double[1];
			if (!NumericHelpers.TryParseDouble(args[0], values))
			{
				NumericHelpers.ThrowCastToNumber("COT", args[0]);
			}

			// There is no separate zero check. At an angle of 0, Math.Sin returns 0 and the double
			// division yields infinity instead of throwing, and that value is converted to text
			// like any other.
			return string.Concat(Math.Cos(values[0]) / Math.Sin(values[0]));
		}
		#endregion
	}

	/// <summary>
	/// CURRENT_DATE: formats the current date and time, with an optional format specifier.
	/// </summary>
	internal class CurrentDateFunction2 : SqlFunction, ElementFormatterBase
	{
		#region ElementFormatterBase Members

		public string Describe()
		{
			return "<mirorel:info title='CURRENT_DATE()' desc='Returns the current datetime value.'><ns prefix=SqlDate         name=http://www.formatters.example/string /><input name='outputformat' desc='The format specifier. Valid specifiers: d (short date pattern), D (long date pattern), f (long date/short time pattern), F (long date/time pattern), g (general short date/time pattern), G (general short date/long time pattern), r or R (RFC1123 pattern), s (sortable date/time pattern), t (short time pattern), T (long time pattern), file (Windows file time), MM/dd/yy, etc.' /><output desc='Returns the current system time stamp.' xs:type='datetime'/></mirorel:info>";
		}

		public override string Evaluate(string[] args)
		{
			// Zero arguments or one argument are accepted.
			if (args.Length > 1)
			{
				throw ErrorMessages2.CreateException("current_date", "You must set one parameter.");
			}

			// With no argument, the standard "G" specifier is used. Otherwise the single argument
			// is passed through unchanged as the format, so text such as "d" or "MM/dd/yy" reaches
			// DateValue.Format exactly as written.
			return DateValue.Now().Format((args?.Length == 0) ? "G" : args[0]);
		}
		#endregion
	}

	/// <summary>
	/// CURRENT_TIMESTAMP: takes no arguments and delegates all the work to a shared
	/// DateTimeEvaluator.
	/// </summary>
	internal class CurrentTimestampFunction2 : SqlFunction, ElementFormatterBase
	{
		private static DateTimeEvaluator evaluator = new DateTimeEvaluator();
		#region ElementFormatterBase Members

		/// <summary>
		/// Unlike the other Describe methods here, this one is virtual, so a derived class can
		/// replace the metadata.
		/// </summary>
		public virtual string Describe()
		{
			return "<mirorel:info title='CURRENT_TIMESTAMP()' desc='Returns the current time stamp of the database system as a datetime value. This value is equal to GETDATE and SYSDATETIME.'><ns prefix=SqlDate         name=http://www.formatters.example/string /><output desc='Returns the current system time stamp as a datetime value.' xs:type='datetime'/></mirorel:info>";
		}

		public override string Evaluate(string[] args)
		{
			// Supplying any argument at all is an error.
			if (args.Length != 0)
			{
				throw ErrorMessages2.CreateException(StringUtil.GetUpperName(this), "No parameters are accepted.");
			}

			// An empty input string and an empty argument array are passed, because this function
			// has nothing of its own to supply.
			return evaluator.Format("", new string[0]);
		}
		#endregion
	}

	/// <summary>
	/// DATEADD: parses an integer amount and a date, shifts the date by that amount in the named
	/// unit, and returns the result as text.
	/// </summary>
	internal class DateAddFunction2 : SqlFunction, ElementFormatterBase
	{
		/// <summary>
		/// These names give meaning to the numeric codes. The map below stores the same numbers as
		/// literals, and the switch in Evaluate tests them as literals.
		/// </summary>
		private const int Year = 0;

		private const int Quarter = 1;

		private const int Month = 2;

		private const int DayOfYear = 3;

		private const int Day = 4;

		private const int Week = 5;

		private const int Weekday = 6;

		private const int Hour = 7;

		private const int Minute = 8;

		private const int Second = 9;

		private const int Millisecond = 10;

		private const int Microsecond = 11;

		private const int Nanosecond = 12;

		/// <summary>
		/// Keys are lowercase names and abbreviations. Values are boxed ints, which is why Evaluate
		/// casts on lookup.
		/// </summary>
		private static PropertyMap datePartCodes;

		/// <summary>
		/// Runs once before first use, so every call shares the finished map. Several keys share
		/// one code; for example "year", "yy" and "yyyy" all map to 0.
		/// </summary>
		static DateAddFunction2()
		{
			datePartCodes = new PropertyMap();
			datePartCodes.Put("year", 0);
			datePartCodes.Put("yy", 0);
			datePartCodes.Put("yyyy", 0);
			datePartCodes.Put("quarter", 1);
			datePartCodes.Put("qq", 1);
			datePartCodes.Put("q", 1);
			datePartCodes.Put("month", 2);
			datePartCodes.Put("mm", 2);
			datePartCodes.Put("m", 2);
			datePartCodes.Put("dayofyear", 3);
			datePartCodes.Put("dy", 3);
			datePartCodes.Put("y", 3);
			datePartCodes.Put("day", 4);
			datePartCodes.Put("dd", 4);
			datePartCodes.Put("d", 4);
			datePartCodes.Put("week", 5);
			datePartCodes.Put("wk", 5);
			datePartCodes.Put("ww", 5);
			datePartCodes.Put("weekday", 6);
			datePartCodes.Put("dw", 6);
			datePartCodes.Put("hour", 7);
			datePartCodes.Put("hh", 7);
			datePartCodes.Put("minute", 8);
			datePartCodes.Put("mi", 8);
			datePartCodes.Put("n", 8);
			datePartCodes.Put("second", 9);
			datePartCodes.Put("ss", 9);
			datePartCodes.Put("s", 9);
			datePartCodes.Put("millisecond", 10);
			datePartCodes.Put("ms", 10);
			datePartCodes.Put("microsecond", 11);
			datePartCodes.Put("mcs", 11);
			datePartCodes.Put("nanosecond", 12);
			datePartCodes.Put("ns", 12);
		}

		#region ElementFormatterBase Members

		public string Describe()
		{
			// The abbreviations listed stop at millisecond, which matches the parts Evaluate can
			// add. Microsecond and nanosecond are in the map but throw.
			return "<mirorel:info title='DATEADD (datepart , integer_number , date [, dateformat])' desc='Returns the datetime value that results from adding the specified number (a signed integer) to the specified date part of the date.'><ns prefix=SqlDate         name=http://www.formatters.example/string /><input name='datepart' desc='The part of the date to add the specified number to. The valid values and abbreviations are year (yy, yyyy), quarter (qq, q), month (mm, m), dayofyear (dy, y), day (dd, d), week (wk, ww), weekday (dw), hour (hh), minute (mi, n), second (ss, s), and millisecond (ms).' req=true/><input name='number' desc='The number to be added.' req=true/><input name='date' desc='The expression of the datetime data type.' /><input name='dateformat' desc='The optional output date format.' /><output desc='The new date.' xs:type='date'/></mirorel:info>";
		}

		public override string Evaluate(string[] args)
		{
			// Three or four arguments are accepted: date part, amount, date and an optional output
			// format.
			if (args.Length < 3)
			{
				throw ErrorMessages2.CreateException(StringUtil.GetUpperName(this), "You must set one parameter.");
			}

			if (args.Length > 4)
			{
				throw ErrorMessages2.CreateException(StringUtil.GetUpperName(this), "You must set one parameter.");
			}

			// The amount is checked first, then the date, and only then the date part. When
			// several inputs are bad, the error names the first one in that order.
			int amount = 0;
			try
			{
				// int.Parse uses the current culture and accepts only whole numbers, so "1.5", an
				// empty string or null all fail. Each failure is reported with the offending text.
				amount = int.Parse(args[1]);
			}
			catch (Exception)
			{
				throw ErrorMessages2.CreateException(StringUtil.GetUpperName(this), "You must provide an integer. Provided [{0}].", args[1]);
			}

			DateValue date;
			try
			{
				// A parse failure of any exception type becomes one uniform error that quotes the
				// input.
				date = DateValue.Parse(args[2]);

			}
			catch (Exception)
			{
				throw ErrorMessages2.CreateException(StringUtil.GetUpperName(this), "The value is not a valid datetime. Provided [{0}].", args[2]);
			}

			// Null means no format was given. It decides between Format and ToString at the end.
			string outputFormat = null;
			if (args.Length > 3)
			{
				outputFormat = args[3];
			}

			// Lowercasing makes the lookup case-insensitive, so "YEAR" and "Yy" both match. A null
			// date part becomes the empty string, which is not a key, so it lands in the default
			// error.
			string datePart = ((args[0] != null) ? args[0].ToLower() : "");
			int partCode = -1;
			if (datePartCodes.ContainsKey(datePart))
			{
				partCode = (int)datePartCodes.Get(datePart);
			}

			switch (partCode)
			{
				case 0:
					date.AddYears(amount);
					break;
				case 1:
					// A quarter is three months. An amount of 2 adds 6 months, and -1 subtracts 3.
					date.AddMonths(amount * 3);
					break;
				case 2:
					date.AddMonths(amount);
					break;
				case 3:
					// Day of year, day and weekday all add whole days, so "dy", "dd" and "dw" give
					// the same result.
					date.AddDays(amount);
					break;
				case 4:
					date.AddDays(amount);
					break;
				case 5:
					// A week is seven days. An amount of 3 adds 21 days.
					date.AddDays(7 * amount);
					break;
				case 6:
					date.AddDays(amount);
					break;
				case 7:
					date.AddHours(amount);
					break;
				case 8:
					date.AddMinutes(amount);
					break;
				case 9:
					date.AddSeconds(amount);
					break;
				case 10:
					date.AddMilliseconds(amount);
					break;
				case 11:
					// Microsecond and nanosecond are recognised by the map but refused here. Their
					// messages differ from the unknown-name error below.
					throw ErrorMessages2.CreateException("dateadd", "Microsecond is not yet supported.");
				case 12:
					throw ErrorMessages2.CreateException("dateadd", "Nanosecond is not yet supported.");
				default:
					throw ErrorMessages2.CreateException("dateadd", "Invalid date part string [{0}].", datePart);
			}

			// When a fourth argument is present, it chooses the output pattern. Otherwise
			// DateValue's own ToString form is returned.
			return (outputFormat != null) ? date.Format(outputFormat) : date.ToString();
		}
		#endregion
	}

	/// <summary>
	/// DATEDIFF: parses two dates and returns their signed difference in days, hours, minutes,
	/// seconds or milliseconds. Every other recognised part throws.
	/// </summary>
	internal class DateDiffFunction2 : SqlFunction, ElementFormatterBase
	{
		private const int Year = 0;

		private const int Quarter = 1;

		private const int Month = 2;

		private const int DayOfYear = 3;

		private const int Day = 4;

		private const int Week = 5;

		private const int Weekday = 6;

		private const int Hour = 7;

		private const int Minute = 8;

		private const int Second = 9;

		private const int Millisecond = 10;

		private const int Microsecond = 11;

		private const int Nanosecond = 12;

		private static PropertyMap datePartCodes;

		static DateDiffFunction2()
		{
			datePartCodes = new PropertyMap();
			datePartCodes.Put("year", 0);
			datePartCodes.Put("yy", 0);
			datePartCodes.Put("yyyy", 0);
			datePartCodes.Put("quarter", 1);
			datePartCodes.Put("qq", 1);
			datePartCodes.Put("q", 1);
			datePartCodes.Put("month", 2);
			datePartCodes.Put("mm", 2);
			datePartCodes.Put("m", 2);
			datePartCodes.Put("dayofyear", 3);
			datePartCodes.Put("dy", 3);
			datePartCodes.Put("y", 3);
			datePartCodes.Put("day", 4);
			datePartCodes.Put("dd", 4);
			datePartCodes.Put("d", 4);
			datePartCodes.Put("week", 5);
			datePartCodes.Put("wk", 5);
			datePartCodes.Put("ww", 5);
			datePartCodes.Put("weekday", 6);
			datePartCodes.Put("dw", 6);
			datePartCodes.Put("hour", 7);
			datePartCodes.Put("hh", 7);
			datePartCodes.Put("minute", 8);
			datePartCodes.Put("mi", 8);
			datePartCodes.Put("n", 8);
			datePartCodes.Put("second", 9);
			datePartCodes.Put("ss", 9);
			datePartCodes.Put("s", 9);
			datePartCodes.Put("millisecond", 10);
			datePartCodes.Put("ms", 10);
			datePartCodes.Put("microsecond", 11);
			datePartCodes.Put("mcs", 11);
			datePartCodes.Put("nanosecond", 12);
			datePartCodes.Put("ns", 12);
		}

		#region ElementFormatterBase Members

		public string Describe()
		{
			// The parts listed here are exactly the five that Evaluate computes.
			return "<mirorel:info title='DATEDIFF ( datepart , startdate , enddate )' desc='Returns the difference (a signed integer) of the specified time interval between the specified start date and end date.'><ns prefix=SqlDate         name=http://www.formatters.example/string /><input name='datepart' desc='The part of the date that is the time interval of the difference between the start date and end date. The valid values and abbreviations are day (dd, d), hour (hh), minute (mi, n), second (ss, s), and millisecond (ms).' req=true/><input name='startdate' desc='The datetime expression of the start date.' req=true/><input name='enddate' desc='The datetime expression of the end date.' req=true/><output desc='The difference (integer).' xs:type='int'/></mirorel:info>";
		}

		public override string Evaluate(string[] args)
		{
			// Exactly three arguments are required: date part, start date and end date.
			if (args.Length != 3)
			{
				throw ErrorMessages2.CreateException(StringUtil.GetUpperName(this), "You must set three parameters.");
			}

			// Both dates are parsed before the part name is looked up, so a bad date is reported
			// ahead of an unknown part.
			DateValue startDate;
			try
			{
				startDate = DateValue.Parse(args[1]);
			}
			catch (Exception)
			{
				throw ErrorMessages2.CreateException(StringUtil.GetUpperName(this), "The value is not a valid datetime. Provided [{0}].", args[1]);
			}

			DateValue endDate;
			try
			{
				endDate = DateValue.Parse(args[2]);
			}
			catch (Exception)
			{
				throw ErrorMessages2.CreateException(StringUtil.GetUpperName(this), "The value is not a valid datetime. Provided [{0}].", args[2]);
			}

			// Uses the same case-insensitive lookup as DATEADD. Null and unknown names both end in
			// the default branch.
			string datePart = ((args[0] != null) ? args[0].ToLower() : "");
			int partCode = -1;
			if (datePartCodes.ContainsKey(datePart))
			{
				partCode = (int)datePartCodes.Get(datePart);
			}

			// Only five of the recognised parts produce a value. The rest throw a "not yet
			// supported" error.
			switch (partCode)
			{
				case 0:
					throw ErrorMessages2.CreateException("datediff", "Year is not yet supported.");
				case 1:
					throw ErrorMessages2.CreateException("datediff", "Quarter is not yet supported.");
				case 2:
					throw ErrorMessages2.CreateException("datediff", "Month is not yet supported.");
				case 3:
					throw ErrorMessages2.CreateException("datediff", "Dayofyear is not yet supported.");
				case 4:
					// DifferenceIn is called on the end date with the start date as its argument.
					// Its second argument picks the unit: 0 for day here, rising to 4 for
					// millisecond in the cases below. This numbering is separate from the
					// date-part codes.
					return string.Concat(endDate.DifferenceIn(startDate, 0));
				case 5:
					throw ErrorMessages2.CreateException("datediff", "Week is not yet supported.");
				case 6:
					throw ErrorMessages2.CreateException("datediff", "Weekday is not yet supported.");
				case 7:
					return string.Concat(endDate.DifferenceIn(startDate, 1));
				case 8:
					return string.Concat(endDate.DifferenceIn(startDate, 2));
				case 9:
					return string.Concat(endDate.DifferenceIn(startDate, 3));
				case 10:
					return string.Concat(endDate.DifferenceIn(startDate, 4));
				case 11:
					throw ErrorMessages2.CreateException("datediff", "Microsecond is not yet supported.");
				case 12:
					throw ErrorMessages2.CreateException("datediff", "Nanosecond is not yet supported.");
				default:
					// Unknown names are reported under "DataException" instead of under the
					// function name.
					throw ErrorMessages2.CreateException("DataException", "Invalid date part string [{0}].", datePart);
			}
		}
		#endregion
	}

	/// <summary>
	/// DATEFROMPARTS: builds a date from three integer arguments and returns it through
	/// ToShortDateString.
	/// </summary>
	internal class DateFromPartsFunction2 : SqlFunction, ElementFormatterBase
	{
		public string Describe()
		{
			return "<mirorel:info title='DATEFROMPARTS(integer_year, integer_month, integer_day)' desc='Returns the datetime value for the specified year, month, and day.'><ns prefix=SqlDate         name=http://www.formatters.example/string /><input name='year' desc='The integer expression specifying the year.' req='true'/><input name='month' desc='The integer expression specifying the month.' req='true'/><input name='day' desc='The integer expression specifying the day.' req='true'/><output desc='The datetime expression for the specified year, month, and day.' xs:type='datetime'/></mirorel:info>";
		}

		public override string Evaluate(string[] args)
		{
			if (args.Length != 3)
			{
				throw ErrorMessages2.CreateException(StringUtil.GetUpperName(this), "You must set three parameters.");
			}

			// Each part is parsed on its own, so the error says which of year, month or day
			// failed. No range check is made here; a month of 13 goes unchanged to the DateValue
			// constructor.
			int year;
			try
			{
				year = int.Parse(args[0]);
			}
			catch (Exception)
			{
				throw ErrorMessages2.CreateException(StringUtil.GetUpperName(this), "Year is not a valid value.");
			}

			int month;
			try
			{
				month = int.Parse(args[1]);
			}
			catch (Exception)
			{
				throw ErrorMessages2.CreateException(StringUtil.GetUpperName(this), "Month is not a valid value.");
			}

			int day;
			try
			{
				day = int.Parse(args[2]);
			}
			catch (Exception)
			{
				throw ErrorMessages2.CreateException(StringUtil.GetUpperName(this), "Day is not a valid value.");
			}

			return new DateValue(year, month, day).ToShortDateString();
		}
	}

	/// <summary>
	/// DATENAME: returns one part of a date as text. Month and weekday use the "MMMM" and "dddd"
	/// patterns, and the other parts use numbers.
	/// </summary>
	internal class DateNameFunction2 : SqlFunction, ElementFormatterBase
	{
		private const int Year = 0;

		private const int Quarter = 1;

		private const int Month = 2;

		private const int DayOfYear = 3;

		private const int Day = 4;

		private const int Week = 5;

		private const int Weekday = 6;

		private const int Hour = 7;

		private const int Minute = 8;

		private const int Second = 9;

		private const int Millisecond = 10;

		private const int Microsecond = 11;

		private const int Nanosecond = 12;

		private const int TzOffset = 13;

		/// <summary>
		/// Same entries as the DATEADD map, plus "tzoffset" and "tz" under code 13.
		/// </summary>
		private static PropertyMap datePartCodes;

		static DateNameFunction2()
		{
			datePartCodes = new PropertyMap();
			datePartCodes.Put("year", 0);
			datePartCodes.Put("yy", 0);
			datePartCodes.Put("yyyy", 0);
			datePartCodes.Put("quarter", 1);
			datePartCodes.Put("qq", 1);
			datePartCodes.Put("q", 1);
			datePartCodes.Put("month", 2);
			datePartCodes.Put("mm", 2);
			datePartCodes.Put("m", 2);
			datePartCodes.Put("dayofyear", 3);
			datePartCodes.Put("dy", 3);
			datePartCodes.Put("y", 3);
			datePartCodes.Put("day", 4);
			datePartCodes.Put("dd", 4);
			datePartCodes.Put("d", 4);
			datePartCodes.Put("week", 5);
			datePartCodes.Put("wk", 5);
			datePartCodes.Put("ww", 5);
			datePartCodes.Put("weekday", 6);
			datePartCodes.Put("dw", 6);
			datePartCodes.Put("hour", 7);
			datePartCodes.Put("hh", 7);
			datePartCodes.Put("minute", 8);
			datePartCodes.Put("mi", 8);
			datePartCodes.Put("n", 8);
			datePartCodes.Put("second", 9);
			datePartCodes.Put("ss", 9);
			datePartCodes.Put("s", 9);
			datePartCodes.Put("millisecond", 10);
			datePartCodes.Put("ms", 10);
			datePartCodes.Put("microsecond", 11);
			datePartCodes.Put("mcs", 11);
			datePartCodes.Put("nanosecond", 12);
			datePartCodes.Put("ns", 12);
			datePartCodes.Put("tzoffset", 13);
			datePartCodes.Put("tz", 13);
		}

		public string Describe()
		{
			return "<mirorel:info title='DATENAME(datepart , date)' desc='Returns the character string that represents the specified date part of the specified date.'><ns prefix=SqlDate         name=http://www.formatters.example/string /><input name='datepart' desc='The part of the date to return. The valid values and abbreviations are year (yy, yyyy), quarter (qq, q), month (mm, m), dayofyear (dy, y), day (dd, d), week (wk, ww), weekday (dw), hour (hh), minute (mi, n), second (ss, s), millisecond (ms), microsecond (mcs), nanosecond (ns), and TZoffset (tz).' req='true'/><input name='date' desc='The datetime expression.' req='true'/><output desc='The string that represents the specified date part of the specified date.' /></mirorel:info>";
		}

		public override string Evaluate(string[] args)
		{
			// Exactly two arguments are required.
			if (args.Length != 2)
			{
				throw ErrorMessages2.CreateException(StringUtil.GetUpperName(this), "Two parameters are required.");
			}

			// A null or empty date part is rejected with its own message, before the date is
			// parsed.
			if (args[0] == null || args[0].Length <= 0)
			{
				throw ErrorMessages2.CreateException(StringUtil.GetUpperName(this), "The date part cannot be null.");
			}

			string dateText = args[1];
			DateValue date;
			try
			{
				date = DateValue.Parse(dateText);

			}
			catch (Exception)
			{
				throw ErrorMessages2.CreateException(StringUtil.GetUpperName(this), "Invalid date-time string.");
			}

			// The part name is lowercased for both the check and the lookup, and that lowercasing
			// follows the current culture.
			int partCode = -1;
			if (datePartCodes.ContainsKey(args[0].ToLower()))
			{
				partCode = (int)datePartCodes.Get(args[0].ToLower());
			}

			switch (partCode)
			{
				case 0:
					return string.Concat(date.GetYear());
				case 1:
					// Derives the quarter from the month by integer division. Month 5 gives (5 -
					// 1) / 3 + 1 = 2, and month 12 gives 4.
					return string.Concat((date.GetMonth() - 1) / 3 + 1);
				case 2:
					// In .NET custom date formatting, "MMMM" means the full month name, and "dddd"
					// below means the full day name. DATEPART returns numbers for these parts
					// instead.
					return date.Format("MMMM");
				case 3:
					return string.Concat(date.GetDayOfYear());
				case 4:
					return string.Concat(date.GetDay());
				case 5:
					// Uses a fresh GregorianCalendar, so the week number does not depend on the
					// current culture. Week 1 is the week that holds January 1, and every week
					// starts on Sunday.
					return string.Concat(new System.Globalization.GregorianCalendar().GetWeekOfYear(date.GetDateTime(), CalendarWeekRule.FirstDay, DayOfWeek.Sunday));
				case 6:
					return date.Format("dddd");
				case 7:
					return string.Concat(date.GetHour());
				case 8:
					return string.Concat(date.GetMinute());
				case 9:
					return string.Concat(date.GetSecond());
				case 10:
					return string.Concat(date.GetMillisecond());
				case 11:
					return date.Format("");
				case 12:
					return date.Format("");
				case 13:
					// TZoffset is a recognised name, but this case refuses it.
					throw ErrorMessages2.CreateException(StringUtil.GetUpperName(this), "TZoffset is not yet supported.");
				default:
					// Unknown names throw WrappedException2 around a formatted message, unlike the
					// other errors in this method, which come from CreateException.
					throw new WrappedException2(ErrorMessages2.Format("Invalid date-part string."));
			}
		}
	}

	/// <summary>
	/// DATEPART: returns one part of a date as a number. The optional datefirst argument, from 1 to
	/// 7, sets the first day of the week used by the week and weekday parts.
	/// </summary>
	internal class DatePartFunction2 : SqlFunction, ElementFormatterBase
	{
		private const int Year = 0;

		private const int Quarter = 1;

		private const int Month = 2;

		private const int DayOfYear = 3;

		private const int Day = 4;

		private const int Week = 5;

		private const int Weekday = 6;

		private const int Hour = 7;

		private const int Minute = 8;

		private const int Second = 9;

		private const int Millisecond = 10;

		private const int Microsecond = 11;

		private const int Nanosecond = 12;

		private const int TzOffset = 13;

		private const int IsoWeek = 14;

		/// <summary>
		/// Same entries as the DATENAME map, plus three ISO week names under code 14.
		/// </summary>
		private static PropertyMap datePartCodes;

		static DatePartFunction2()
		{
			datePartCodes = new PropertyMap();
			datePartCodes.Put("year", 0);
			datePartCodes.Put("yy", 0);
			datePartCodes.Put("yyyy", 0);
			datePartCodes.Put("quarter", 1);
			datePartCodes.Put("qq", 1);
			datePartCodes.Put("q", 1);
			datePartCodes.Put("month", 2);
			datePartCodes.Put("mm", 2);
			datePartCodes.Put("m", 2);
			datePartCodes.Put("dayofyear", 3);
			datePartCodes.Put("dy", 3);
			datePartCodes.Put("y", 3);
			datePartCodes.Put("day", 4);
			datePartCodes.Put("dd", 4);
			datePartCodes.Put("d", 4);
			datePartCodes.Put("week", 5);
			datePartCodes.Put("wk", 5);
			datePartCodes.Put("ww", 5);
			datePartCodes.Put("weekday", 6);
			datePartCodes.Put("dw", 6);
			datePartCodes.Put("hour", 7);
			datePartCodes.Put("hh", 7);
			datePartCodes.Put("minute", 8);
			datePartCodes.Put("mi", 8);
			datePartCodes.Put("n", 8);
			datePartCodes.Put("second", 9);
			datePartCodes.Put("ss", 9);
			datePartCodes.Put("s", 9);
			datePartCodes.Put("millisecond", 10);
			datePartCodes.Put("ms", 10);
			datePartCodes.Put("microsecond", 11);
			datePartCodes.Put("mcs", 11);
			datePartCodes.Put("nanosecond", 12);
			datePartCodes.Put("ns", 12);
			datePartCodes.Put("tzoffset", 13);
			datePartCodes.Put("tz", 13);
			datePartCodes.Put("iso_week", 14);
			datePartCodes.Put("isowk", 14);
			datePartCodes.Put("isoww", 14);
		}

		public string Describe()
		{
			return "<mirorel:info title='DATEPART(datepart, date [,datefirst])' desc='Returns a character string that represents the specified date part of the specified date.'><ns prefix=SqlDate         name=http://www.formatters.example/string /><input name='datepart' desc='The part of the date to return. The valid values and abbreviations are year (yy, yyyy), quarter (qq, q), month (mm, m), dayofyear (dy, y), day (dd, d), week (wk, ww), weekday (dw), hour (hh), minute (mi, n), second (ss, s), millisecond (ms), microsecond (mcs), nanosecond (ns), TZoffset (tz), and ISO_WEEK (isowk,isoww).' req=true/><input name='date' desc='The datetime string.' req=true/><input name='datefirst' desc='The optional datetime string.' /><output desc='The string that represents the specified date part of the specified date.'/></mirorel:info>";
		}

		public override string Evaluate(string[] args)
		{
			// Two or three arguments are accepted: date part, date and optional datefirst.
			if (args.Length < 2)
			{
				throw ErrorMessages2.CreateException(StringUtil.GetUpperName(this), "You must set at least two parameters.");
			}

			if (args.Length > 3)
			{
				throw ErrorMessages2.CreateException(StringUtil.GetUpperName(this), "You can set at most three parameters.");
			}

			if (args[0] == null || args[0].Length <= 0)
			{
				throw ErrorMessages2.CreateException(StringUtil.GetUpperName(this), "The date part cannot be null.");
			}

			string dateText = args[1];
			string dateFirstText = "";
			// Lowercased once here and reused for the lookup below.
			string datePart = args[0].ToLower();
			if (args.Length > 2)
			{
				dateFirstText = args[2];
			}

			DateValue date;
			try
			{
				date = DateValue.Parse(dateText);
			}
			catch (Exception)
			{
				throw ErrorMessages2.CreateException(StringUtil.GetUpperName(this), "Invalid date-time string.");
			}

			// When the third argument is missing or empty, datefirst stays at 7.
			int dateFirst = 7;
			bool valid = false;
			try
			{
				if (dateFirstText != null && dateFirstText.Length > 0)
				{
					dateFirst = int.Parse(dateFirstText);
				}

				// Values outside 1 to 7, such as 0 or 8, and text that int.Parse rejects all leave
				// valid false and raise the same error. This check runs for every date part,
				// including parts that never use datefirst.
				if (dateFirst >= 1 && dateFirst <= 7)
				{
					valid = true;
				}
			}
			catch (Exception)
			{
				valid = false;
			}

			if (!valid)
			{
				throw ErrorMessages2.CreateException(StringUtil.GetUpperName(this), "The datefirst parameter must be an integer from 1 to 7.");
			}

			// Remaps datefirst to a 1-based index starting from Sunday. 7 becomes 7 % 7 + 1 = 1
			// and 1 becomes 2, so subtracting 1 gives a System.DayOfWeek value (0 for Sunday, 1
			// for Monday).
			dateFirst = dateFirst % 7 + 1;
			int partCode = -1;
			if (datePartCodes.ContainsKey(datePart))
			{
				partCode = (int)datePartCodes.Get(datePart);
			}

			switch (partCode)
			{
				case 0:
					return string.Concat(date.GetYear());
				case 1:
					return string.Concat((date.GetMonth() - 1) / 3 + 1);
				case 2:
					return string.Concat(date.GetMonth());
				case 3:
					return string.Concat(date.GetDayOfYear());
				case 4:
					return string.Concat(date.GetDay());
				case 5:
					// Takes the week number from the current culture's calendar. Week 1 holds
					// January 1, and weeks start on the day chosen by datefirst, whereas DATENAME
					// uses a fixed Gregorian calendar and Sunday.
					return string.Concat(CultureInfo.CurrentCulture.Calendar.GetWeekOfYear(date.GetDateTime(), CalendarWeekRule.FirstDay, (DayOfWeek)(dateFirst - 1)));
				case 6:
					// The value of GetDayOfWeek plus one is compared with the remapped dateFirst.
					// For example, dayOfWeek 3 with dateFirst 2 gives 3 - 2 + 1 = 2.
					int dayOfWeek = date.GetDayOfWeek() + 1;
					if (dayOfWeek >= dateFirst)
					{
						return string.Concat(dayOfWeek - dateFirst + 1);
					}

					// Wraps around when the day comes before the first day of the week. dayOfWeek
					// 1 with dateFirst 2 gives 1 - 2 + 8 = 7, which keeps the result in 1 to 7.
					return string.Concat(dayOfWeek - dateFirst + 8);
				case 7:
					return string.Concat(date.GetHour());
				case 8:
					return string.Concat(date.GetMinute());
				case 9:
					return string.Concat(date.GetSecond());
				case 10:
					return string.Concat(date.GetMillisecond());
				case 11:
					return date.Format("");
				case 12:
					return date.Format("");
				case 13:
					throw ErrorMessages2.CreateException(StringUtil.GetUpperName(this), "TZoffset is not yet supported.");
				case 14:
					// The ISO week comes from DateValue.GetIsoWeekOfYear, not from the culture
					// calendar used for "week", and it ignores datefirst.
					return string.Concat(date.GetIsoWeekOfYear());
				default:
					// As in DATENAME, unknown names throw WrappedException2.
					throw new WrappedException2(ErrorMessages2.Format("Invalid date-part string."));
			}
		}
	}


}
