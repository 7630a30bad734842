/*
 * Implements a DATE_FORMAT function that turns a date value and a format pattern into text.
 * Evaluate first turns the first argument into a MIRORELDateTime, parsing it when it is a string.
 * It then walks the pattern one character at a time. A character after '%' selects a date part,
 * and every other character is copied as it is. A null, unparseable or non-date first argument, or
 * an empty pattern, gives null.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Globalization;
using EvdeFen.Functions;
using nsoftware;
using MelmeTro.core;
using MelmeTro.core.j2cs;

namespace EvdeFen.Functions
{
    /// <summary>
    /// Format a date.
    ///
    /// DATE_FORMAT(TargetDateTime, Format)
    /// </summary>
    internal class DATE_FORMAT : DbFunction
    {
        /// <summary>
        /// Registers the function under the name DATE_FORMAT; the numeric base arguments are passed
        /// through unchanged.
        /// </summary>
        public DATE_FORMAT() : base("DATE_FORMAT", 16, 2, 2)
        {
        }

        public override object Evaluate(object[] parameters)
        {
			// Runs before either slot is read, so parameters[0] and parameters[1] are used only
			// after the base check has run.
			CheckParameters(parameters);

			if (!IsNullParameter(parameters[0]))
			{
				object Obj = parameters[0];
				object dateTime = null;
				if (Obj is string)
				{
				    try
				    {
				        // A parse failure is swallowed, so dateTime stays null and the check below
				        // returns null instead of raising an error.
				        dateTime = MIRORELDateTime.Parse((string) Obj);
				    }
				    catch (Exception e)
				    {
				    }
				}
				else if (Obj is MIRORELDateTime)
				{
					dateTime = (MIRORELDateTime)Obj;
				}

				// dateTime is typed as object, so this one test catches a failed parse, a null
				// parse result and any first argument that is neither a string nor a
				// MIRORELDateTime.
				if (dateTime as MIRORELDateTime == null)
				{
					return null;
				}

                var output = new ByteBuffer();
				// The pattern is read as a string whatever its type. A null or empty pattern skips
				// the loop and returns null, not an empty string.
				string Format = DbFunction.Converter.GetValueAsString(parameters[1]);
                if(!Utilities.IsNullOrEmpty(Format))
                {
                    // Set after a '%' so that the next character is read as a specifier. A '%' at
                    // the very end of the pattern is dropped without output.
                    bool prevWasDelta = false;
                    
                    for (int i = 0; i < Format.Length; i++)
                    {
                        char Ch = Format[i];

                        // Only a '%' seen outside a sequence starts one, so "%%" reaches the
                        // default case below and writes a single '%'.
                        if (!prevWasDelta)
                        {
                            if (Ch == '%')
                            {
                                prevWasDelta = true;
                                continue;
                            }
                        }
                        else
                        {
                            prevWasDelta = false;
	                        switch(Ch)
	                        {
		                        // Day of month... 1,2,3...
		                        case 'd':
			                        // GetDay is appended as a number, so day 5 gives "5" with no
			                        // padding.
			                        output.Append(((MIRORELDateTime) dateTime).GetDay());
			                        break;

		                        case 'D':
			                        // '%D' and '%M' are rejected with a localized error and are
			                        // not copied through.
			                        throw FunctionExceptions.Exception(GetName(), FunctionExceptions.LocalizedMessage("UnrecognizedSequenceInFunction", "%" + Ch));

		                        // Month name (January, February, March...)
		                        // .NET doesn't support this
		                        case 'M':
			                        throw FunctionExceptions.Exception(GetName(), FunctionExceptions.LocalizedMessage("UnrecognizedSequenceInFunction", "%" + Ch));

		                        // Numeric month... (1,2,3...)
		                        case 'm':
			                        output.Append(((MIRORELDateTime) dateTime).GetMonth());
			                        break;

		                        // Month abbreviation... (Jan,Feb,Mar...)
		                        case 'b':
			                        output.Append(((MIRORELDateTime) dateTime).ToString("MMM"));
			                        break;

		                        // Numeric month.
		                        case 'c':
			                        // '%c' gives the same output as '%m'.
			                        output.Append(((MIRORELDateTime) dateTime).GetMonth());
			                        break;

		                        // Year with four numbers.
		                        case 'Y':
			                        output.Append(((MIRORELDateTime) dateTime).ToString("yyyy"));
			                        break;

		                        // Year with 2 numbers.
		                        case 'y':
			                        output.Append(((MIRORELDateTime) dateTime).ToString("yy"));
			                        break;

		                        // Hour (0-23)
		                        case 'H':
			                        output.Append(((MIRORELDateTime) dateTime).ToString("HH"));
			                        break;

		                        // Minutes (0-59)
		                        case 'i':
			                        output.Append(((MIRORELDateTime) dateTime).ToString("mm"));
			                        break;

		                        // Seconds (0-59)
		                        case 's':
			                        output.Append(((MIRORELDateTime) dateTime).ToString("ss"));
			                        break;

		                        // Hour (1-12)
		                        // AM/PM format
		                        case 'h':
			                        output.Append(((MIRORELDateTime) dateTime).ToString("hh"));
			                        break;

		                        // Hour (0-23)
		                        case 'k':
			                        // Unlike '%H', the hour is not padded here, so 7 o'clock gives
			                        // "7" rather than "07".
			                        output.Append(((MIRORELDateTime) dateTime).GetHour());
			                        break;

		                        // Hour (1-12)
		                        case 'l':
			                        // The '%' prefix makes a one-letter custom specifier under
			                        // .NET format rules, giving an unpadded 1-12 hour.
			                        output.Append(((MIRORELDateTime) dateTime).ToString("%h"));
			                        break;

		                        // AM/PM.
		                        case 'p':
			                        output.Append(((MIRORELDateTime) dateTime).ToString("tt"));
			                        break;

		                        // Value between 000 and 365 representing day of year.
		                        case 'j':
			                        // Pads to three digits: day of year 5 becomes "005".
			                        output.Append(((MIRORELDateTime) dateTime).GetDayOfYear().ToString("000"));
			                        break;

		                        // Value between 0 and 6 representing day of week.
		                        case 'w':
			                        output.Append(((MIRORELDateTime) dateTime).GetDayOfWeek());
			                        break;

		                        // Value between 0 and 6 representing day of week... but starts at Monday.
		                        // (Monday - 0, Tuesday = 1 ... Sun = 6)
		                        case 'u':
		                        {
			                        int dow = ((MIRORELDateTime) dateTime).GetDayOfWeek();
			                        // Shifts the weekday down by one and wraps: 1 becomes 0, 6
			                        // becomes 5, and 0 wraps from -1 to 6.
			                        if (--dow < 0)
			                        {
				                        dow = 6;
			                        }
			                        output.Append(dow);
			                        break;
		                        }


		                        // Value between 0 and 51 representing week number of Year... starts Monday.
		                        // MySQL 1-51!
		                        case 'V':
		                        {
			                        int week = ((MIRORELDateTime) dateTime).GetWeekOfYear();
			                        // Pads to two digits: week 3 becomes "03".
			                        output.Append(week.ToString("00"));
			                        break;
		                        }

		                        // Value between 0 and 51 representing week number of Year... starts Monday.
		                        // MySQL 1-51
		                        case 'v':
		                        {
			                        // The result depends on the current culture's calendar. Each
			                        // week starts on Monday, and the first week is the first full
			                        // one, so days before the first Monday of a year can fall in
			                        // week 0 or in the previous year's last week.
			                        Calendar calendar = CultureInfo.CurrentCulture.Calendar;
			                        int week = calendar.GetWeekOfYear(((MIRORELDateTime) dateTime).GetDateTime(), CalendarWeekRule.FirstFullWeek, DayOfWeek.Monday);
			                        output.Append(week.ToString("00"));
			                        break;
		                        }

		                        default:
		                        {
			                        // An unknown specifier writes only the character itself, so
			                        // "%q" gives "q" and the '%' is lost.
			                        output.Append(Ch);
			                        break;
		                        }
	                        }
	                        // Skips the literal append below, so a specifier character is never
	                        // also written as plain text.
	                        continue;
	                    }
	                    
	                    // Reached only for characters outside a '%' sequence, which are copied to
	                    // the output unchanged.
	                    output.Append(Ch);
                    }

                    return output.ToString();
                }

                return null;
			}

			return null;
        }
    }
}
