using EvdeFen;
using EvdeFen.Sql;

namespace App.Messaging
{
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
			if (functions == null)
			{
				//fill the map
				functions = new KeyValueMap<string, IFunction>();

				//math functions
				functions.A("ABS", new AbsFunction());
				functions.A("EXPR", new ExpressionFunction());
				functions.A("SUBSTRING", new SubstringFunction());
				functions.A("JSON_EXTRACT", new JsonExtract());
				functions.A("JSON_AVG", new JsonAvg());
				functions.A("JSON_COUNT", new JsonCount());
				functions.A("JSON_MAX", new JsonMax());
				functions.A("JSON_MIN", new MinFunction2());
				functions.A("JSON_SUM", new SumFunction2());
				//string functions
				functions.A("CONCAT", new ConcatFunction());
				functions.A("UPPER", new UpperFunction2());
				functions.A("ASCII", new AsciiFunction());
				functions.A("CHAR", new CharFunction());
				functions.A("CHARINDEX", new CharIndexFunction());
				functions.A("INDEXOF", new IndexOf());
				functions.A("CONTAINS", new ContainsFunction());
				functions.A("LEN", new LengthFunction());
				functions.A("LTRIM", new TrimLeftFunction());
				functions.A("NCHAR", new CharFromCodeFunction());
				functions.A("SOUNDEX", new SoundexFunction());
				functions.A("SPACE", new SpaceFunction());
				functions.A("TRIM", new TrimFunction2());
				functions.A("RTRIM", new TrimRightFunction());
				functions.A("UNICODE", new UnicodeFunction2());
				functions.A("PATINDEX", new PatternIndexFunction());
				functions.A("STR", new StrFunction());
				functions.A("QUOTENAME", new QuoteNameFunction());
				functions.A("STUFF", new StuffFunction());
				functions.A("REPLACE", new ReplaceFunction());
				functions.A("FORMAT", new Format());
				functions.A("REPLICATE", new RepeatFunction());
				functions.A("LEFT", new LeftFunction());
				functions.A("REVERSE", new ReverseFunction());
				functions.A("RIGHT", new RightFunction());
				functions.A("LOWER", new LowerFunction());
				functions.A("STARTSWITH", new StartsWithFunction());
				functions.A("ENDSWITH", new EndsWithFunction());

				//new extension functions
				functions.A("XML_EXTRACT", new XmlExtractFunction2());
				functions.A("TOSTRING", new ToStringFunction2());

				//date-time functions
				functions.A("CURRENT_TIMESTAMP", new CurrentTimestampFunction());
				functions.A("DATEFROMPARTS", new DateFromPartsFunction());
				functions.A("DATENAME", new DateNameFunction());
				functions.A("DATEPART", new DatePartFunction());
				functions.A("DATETIME2FROMPARTS", new DateTime2FromPartsFunction());
				functions.A("EOMONTH", new EomonthFunction());
				functions.A("SMALLDATETIMEFROMPARTS", new SmallDateTimeFunction());
				functions.A("ISDATE", new IsDate());
				functions.A("SYSUTCDATETIME", new SysUtcDateTimeFunction());
				//add a few more (start)
				functions.A("DATETIMEFROMPARTS", new DateTimeFromPartsFunction());
				functions.A("SYSUTCDATETIME", new SysUtcDateTimeFunction());
				functions.A("TIMEFROMPARTS", new TimeFromPartsFunction2());
				//add a few more (end)

				//keep the simple date functions
				functions.A("YEAR", new YearFunction2());
				functions.A("MONTH", new MonthFunction());
				functions.A("DAY", new DayFunction());
				functions.A("DATEDIFF", new DateDiffFunction());
				functions.A("DATEADD", new DateAddFunction());

				functions.A("FROM_UNIXTIME", new FromUnixTime());

				//math expressions
				functions.A("ACOS", new AcosFunction());
				functions.A("ASIN", new AsinFunction());
				functions.A("ATAN", new AtanFunction());
				functions.A("ATN2", new Atan2Function());
				functions.A("CEILING", new CeilingFunction());
				functions.A("COS", new CosFunction());
				functions.A("COT", new CotFunction());
				functions.A("DEGREES", new DegreesFunction());
				functions.A("EXP", new ExpFunction());
				functions.A("FLOOR", new Floor2());
				functions.A("LOG", new LogFunction());
				functions.A("LOG10", new Log10Function());
				functions.A("PI", new PiFunction());
				functions.A("POWER", new PowerFunction());
				functions.A("RADIANS", new RadiansFunction());
				functions.A("RAND", new RandomFunction());
				functions.A("ROUND", new RoundFunction());
				functions.A("SIGN", new SignFunction());
				functions.A("SIN", new SinFunction());
				functions.A("SQRT", new SqrtFunction());
				functions.A("SQUARE", new SquareFunction());
				functions.A("TAN", new TanFunction());

				//add a few more (start)
				functions.A("CURRENT_DATE", new CurrentDateFunction());
				functions.A("GETDATE", new GetDate());
				functions.A("GETUTCDATE", new GetUtcDate());
				functions.A("SYSDATETIME", new SysDateTimeFunction());
				functions.A("STRTODATE", new StringToDateFunction());
				//end

				functions.A("HEX", new Hex());

				functions.A("FDQUARTER", new FirstDayOfQuarter());
				functions.A("LDQUARTER", new AddQuartersFunction());
				functions.A("FDMONTH", new FirstDayOfMonth());
				functions.A("LDMONTH", new AddMonthsFunction());
				functions.A("FDWEEK", new FirstDayOfWeek());
				functions.A("LDWEEK", new WeekStartFunction());
				functions.A("NEGATE", new NegateFunction());
				functions.A("QUARTER", new QuarterFunction());
				functions.A("MOD", new ModFunction());
				functions.A("WEEK", new WeekFunction());
				functions.A("HOUR", new Hour());
				functions.A("MINUTE", new MinuteFunction());
				functions.A("SECOND", new SecondFunction());
				functions.A("DAYOFWEEK", new DayOfWeekFunction());
				functions.A("DAYOFMONTH", new DayOfMonthFunction());
				functions.A("DAYOFYEAR", new DayOfYearFunction());

				functions.A("LOCATE", new LocateFunction());
				functions.A("ATAN2", new Atan2AliasFunction());
				functions.A("CHAR_LENGTH", new CharLengthFunction());
				functions.A("OCTET_LENGTH", new ByteLengthFunction());
				functions.A("DATE_FORMAT", new DateFormatFunction());
				functions.A("TRUNC", new TruncFunction());
				functions.A("DATE_TRUNC", new DateTruncFunction());

				functions.A("DATE", new DateFunction());

				functions.A("FILESIZE", new FileSize());
				functions.A("FILEMODIFIEDTIME", new FileModifiedTime());

				functions.A("TO_DAYS", new ToDaysFunction());

				functions.A("LAST_WEEK", new LastWeekFunction());
				functions.A("LAST_MONTH", new LastMonthFunction());
				functions.A("LAST_YEAR", new LastYearFunction());
			}

			return functions;
		}
	}
}
