/*
 * Builds and hands out the table that maps uppercase SQL function names to the objects that
 * evaluate them. The map is created and filled on the first GetFunctions call, and the same
 * instance is returned on every later call. Any change a caller makes to it is therefore seen by
 * all later callers. Lookups use the key, which need not match the class name.
 */
using EvdeFen;
using EvdeFen.Sql;

namespace App.Messaging
{
	/// <summary>
	/// Holds only static state, so every caller in the process shares one registry.
	/// </summary>
	internal class FunctionRegistry
	{
		/// <summary>
		/// map to hold the adv functions
		/// </summary>
		private static KeyValueMap<string, IFunction> functions;

		/// <summary>
		/// gets a map to hold the advanced functions
		/// </summary>
		public static KeyValueMap<string, IFunction> GetFunctions()
		{
			// The map is built only while the field is still null. Each function object is created
			// once and then reused for every query that names it.
			if (functions == null)
			{
				//fill the map
				functions = new KeyValueMap<string, IFunction>();

				//math functions
				functions.Put("ABS", new AbsFunction());
				// The key is the name used in SQL text and can differ from the class name, for
				// example JSON_MIN maps to MinFunction2 and REPLICATE to RepeatFunction.
				functions.Put("EXPR", new ExpressionFunction());
				functions.Put("SUBSTRING", new SubstringFunction());
				// The JSON_ names map to their own classes, separate from any plain aggregate
				// functions.
				functions.Put("JSON_EXTRACT", new JsonExtract());
				functions.Put("JSON_AVG", new JsonAvg());
				functions.Put("JSON_COUNT", new JsonCount());
				functions.Put("JSON_MAX", new JsonMax());
				functions.Put("JSON_MIN", new MinFunction2());
				functions.Put("JSON_SUM", new SumFunction2());
				//string functions
				functions.Put("CONCAT", new ConcatFunction());
				// The string functions follow. ENDSWITH is served by EndsWithFunction, which
				// returns 1 or 0 rather than a boolean.
				functions.Put("UPPER", new UpperFunction2());
				functions.Put("ASCII", new AsciiFunction());
				functions.Put("CHAR", new CharFunction());
				functions.Put("CHARINDEX", new CharIndexFunction());
				functions.Put("INDEXOF", new IndexOf());
				functions.Put("CONTAINS", new ContainsFunction());
				functions.Put("LEN", new LengthFunction());
				functions.Put("LTRIM", new TrimLeftFunction());
				functions.Put("NCHAR", new CharFromCodeFunction());
				functions.Put("SOUNDEX", new SoundexFunction());
				functions.Put("SPACE", new SpaceFunction());
				// TRIM, LTRIM and RTRIM are three separate classes, so each must be changed on its
				// own.
				functions.Put("TRIM", new TrimFunction2());
				functions.Put("RTRIM", new TrimRightFunction());
				functions.Put("UNICODE", new UnicodeFunction2());
				functions.Put("PATINDEX", new PatternIndexFunction());
				functions.Put("STR", new StrFunction());
				functions.Put("QUOTENAME", new QuoteNameFunction());
				functions.Put("STUFF", new StuffFunction());
				functions.Put("REPLACE", new ReplaceFunction());
				functions.Put("FORMAT", new Format());
				functions.Put("REPLICATE", new RepeatFunction());
				functions.Put("LEFT", new LeftFunction());
				functions.Put("REVERSE", new ReverseFunction());
				functions.Put("RIGHT", new RightFunction());
				functions.Put("LOWER", new LowerFunction());
				functions.Put("STARTSWITH", new StartsWithFunction());
				functions.Put("ENDSWITH", new EndsWithFunction());

				//new extension functions
				functions.Put("XML_EXTRACT", new XmlExtractFunction2());
				functions.Put("TOSTRING", new ToStringFunction2());

				//date-time functions
				functions.Put("CURRENT_TIMESTAMP", new CurrentTimestampFunction());
				// DATEPART, DATETIME2FROMPARTS and EOMONTH resolve to the classes whose Evaluate
				// methods parse parts, fractions and month offsets as shown above.
				functions.Put("DATEFROMPARTS", new DateFromPartsFunction());
				functions.Put("DATENAME", new DateNameFunction());
				functions.Put("DATEPART", new DatePartFunction());
				functions.Put("DATETIME2FROMPARTS", new DateTime2FromPartsFunction());
				functions.Put("EOMONTH", new EomonthFunction());
				functions.Put("SMALLDATETIMEFROMPARTS", new SmallDateTimeFunction());
				functions.Put("ISDATE", new IsDate());
				functions.Put("SYSUTCDATETIME", new SysUtcDateTimeFunction());
				//add a few more (start)
				functions.Put("DATETIMEFROMPARTS", new DateTimeFromPartsFunction());
				functions.Put("SYSUTCDATETIME", new SysUtcDateTimeFunction());
				functions.Put("TIMEFROMPARTS", new TimeFromPartsFunction2());
				//add a few more (end)

				//keep the simple date functions
				functions.Put("YEAR", new YearFunction2());
				functions.Put("MONTH", new MonthFunction());
				// DAY is also reached through DAYOFMONTH, whose class delegates to its own
				// DayFunction instance.
				functions.Put("DAY", new DayFunction());
				functions.Put("DATEDIFF", new DateDiffFunction());
				functions.Put("DATEADD", new DateAddFunction());

				functions.Put("FROM_UNIXTIME", new FromUnixTime());

				//math expressions
				functions.Put("ACOS", new AcosFunction());
				functions.Put("ASIN", new AsinFunction());
				functions.Put("ATAN", new AtanFunction());
				// ATN2 here and ATAN2 further down map to different classes, so a change to one
				// does not affect the other.
				functions.Put("ATN2", new Atan2Function());
				functions.Put("CEILING", new CeilingFunction());
				functions.Put("COS", new CosFunction());
				functions.Put("COT", new CotFunction());
				// DEGREES and EXP map to the functions that return double results from numeric
				// input.
				functions.Put("DEGREES", new DegreesFunction());
				functions.Put("EXP", new ExpFunction());
				functions.Put("FLOOR", new Floor2());
				functions.Put("LOG", new LogFunction());
				functions.Put("LOG10", new Log10Function());
				functions.Put("PI", new PiFunction());
				functions.Put("POWER", new PowerFunction());
				functions.Put("RADIANS", new RadiansFunction());
				functions.Put("RAND", new RandomFunction());
				functions.Put("ROUND", new RoundFunction());
				functions.Put("SIGN", new SignFunction());
				functions.Put("SIN", new SinFunction());
				functions.Put("SQRT", new SqrtFunction());
				functions.Put("SQUARE", new SquareFunction());
				functions.Put("TAN", new TanFunction());

				//add a few more (start)
				functions.Put("CURRENT_DATE", new CurrentDateFunction());
				functions.Put("GETDATE", new GetDate());
				functions.Put("GETUTCDATE", new GetUtcDate());
				functions.Put("SYSDATETIME", new SysDateTimeFunction());
				functions.Put("STRTODATE", new StringToDateFunction());
				//end

				functions.Put("HEX", new Hex());

				// Each key is mapped to the class named beside it. The key alone does not
				// determine which computation runs.
				functions.Put("FDQUARTER", new FirstDayOfQuarter());
				functions.Put("LDQUARTER", new AddQuartersFunction());
				functions.Put("FDMONTH", new FirstDayOfMonth());
				functions.Put("LDMONTH", new AddMonthsFunction());
				functions.Put("FDWEEK", new FirstDayOfWeek());
				functions.Put("LDWEEK", new WeekStartFunction());
				functions.Put("NEGATE", new NegateFunction());
				functions.Put("QUARTER", new QuarterFunction());
				functions.Put("MOD", new ModFunction());
				functions.Put("WEEK", new WeekFunction());
				functions.Put("HOUR", new Hour());
				functions.Put("MINUTE", new MinuteFunction());
				functions.Put("SECOND", new SecondFunction());
				// DAYOFWEEK returns a 1-based weekday and DAYOFYEAR returns DateValue's day of
				// year.
				functions.Put("DAYOFWEEK", new DayOfWeekFunction());
				functions.Put("DAYOFMONTH", new DayOfMonthFunction());
				functions.Put("DAYOFYEAR", new DayOfYearFunction());

				functions.Put("LOCATE", new LocateFunction());
				functions.Put("ATAN2", new Atan2AliasFunction());
				functions.Put("CHAR_LENGTH", new CharLengthFunction());
				functions.Put("OCTET_LENGTH", new ByteLengthFunction());
				// DATE_FORMAT uses the percent-directive formatter, and DATE_TRUNC uses the
				// uppercase format-code truncation.
				functions.Put("DATE_FORMAT", new DateFormatFunction());
				functions.Put("TRUNC", new TruncFunction());
				functions.Put("DATE_TRUNC", new DateTruncFunction());

				functions.Put("DATE", new DateFunction());

				// FILESIZE and FILEMODIFIEDTIME are registered like any other name and are looked
				// up the same way.
				functions.Put("FILESIZE", new FileSize());
				functions.Put("FILEMODIFIEDTIME", new FileModifiedTime());

				functions.Put("TO_DAYS", new ToDaysFunction());

				functions.Put("LAST_WEEK", new LastWeekFunction());
				functions.Put("LAST_MONTH", new LastMonthFunction());
				functions.Put("LAST_YEAR", new LastYearFunction());
			}

			// Returns the shared map itself, not a copy.
			return functions;
		}
	}
}
