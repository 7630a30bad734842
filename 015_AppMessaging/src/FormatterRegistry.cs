using System;

namespace App.Messaging
{
    /// <summary>
    /// Maps upper-case formatter names to function types and falls back to FormatterRegistry2 for
    /// names not listed here.
    /// </summary>
    internal class FormatterRegistry
    {
        private static KeyValueMap<String, System.Type> formatterTypes;

        public static System.Type ResolveFormatterType(String className)
        {
            // The table is built lazily on first call. The null check and fill are not
            // synchronized, so concurrent first calls may each build it.
            if (formatterTypes == null)
            {
                formatterTypes = new KeyValueMap<String, System.Type>();
                // Keys must match className exactly as passed; the lookup applies no case folding
                // of its own.
                formatterTypes.Add("MELMETRO.FORMATTERS.ABS2", typeof(Abs2Function));
                formatterTypes.Add("MELMETRO.FORMATTERS.ACOS", typeof(AcosFunction));
                formatterTypes.Add("MELMETRO.FORMATTERS.ASCII", typeof(AsciiFunction));
                formatterTypes.Add("MELMETRO.FORMATTERS.ASIN", typeof(AsinFunction));
                formatterTypes.Add("MELMETRO.FORMATTERS.ATAN", typeof(AtanFunction));
                formatterTypes.Add("MELMETRO.FORMATTERS.ATN2", typeof(Atn2Function));
                formatterTypes.Add("MELMETRO.FORMATTERS.CEILING2", typeof(Ceiling2Function));
                formatterTypes.Add("MELMETRO.FORMATTERS.CHAR2", typeof(Char2Function));
                formatterTypes.Add("MELMETRO.FORMATTERS.CHARINDEX", typeof(CharIndexFunction));
                formatterTypes.Add("MELMETRO.FORMATTERS.CONCAT", typeof(ConcatFunction));
                formatterTypes.Add("MELMETRO.FORMATTERS.CONTAINS2", typeof(Contains2Function));
                formatterTypes.Add("MELMETRO.FORMATTERS.COS", typeof(CosFunction));
                formatterTypes.Add("MELMETRO.FORMATTERS.COT", typeof(CotFunction));
                formatterTypes.Add("MELMETRO.FORMATTERS.CURRENT_DATE", typeof(CurrentDateFunction));
                formatterTypes.Add("MELMETRO.FORMATTERS.CURRENT_TIMESTAMP", typeof(CurrentTimestampFunction));
                formatterTypes.Add("MELMETRO.FORMATTERS.DATEADD2", typeof(DateAdd2Function));
                formatterTypes.Add("MELMETRO.FORMATTERS.DATEDIFF2", typeof(DateDiff2Function));
                formatterTypes.Add("MELMETRO.FORMATTERS.DATEFROMPARTS", typeof(DateFromPartsFunction));
                formatterTypes.Add("MELMETRO.FORMATTERS.DATENAME", typeof(DateNameFunction));
                formatterTypes.Add("MELMETRO.FORMATTERS.DATEPART", typeof(DatePartFunction));
                formatterTypes.Add("MELMETRO.FORMATTERS.DATETIME2FROMPARTS", typeof(DateTime2FromPartsFunction));
                formatterTypes.Add("MELMETRO.FORMATTERS.DATETIMEFROMPARTS", typeof(DateTimeFromPartsFunction));
                formatterTypes.Add("MELMETRO.FORMATTERS.DAY2", typeof(Day2Function));
                formatterTypes.Add("MELMETRO.FORMATTERS.DEGREES", typeof(DegreesFunction));
                formatterTypes.Add("MELMETRO.FORMATTERS.EOMONTH", typeof(EoMonthFunction));
                formatterTypes.Add("MELMETRO.FORMATTERS.ENDSWITH2", typeof(EndsWith2Function));
                formatterTypes.Add("MELMETRO.FORMATTERS.EXP", typeof(ExpFunction));
                formatterTypes.Add("MELMETRO.FORMATTERS.EXPR2", typeof(Expr2Function));
                formatterTypes.Add("MELMETRO.FORMATTERS.FLOOR2", typeof(Floor2Function));
                formatterTypes.Add("MELMETRO.FORMATTERS.FORMAT", typeof(FormatFunction));
                formatterTypes.Add("MELMETRO.FORMATTERS.GETDATE", typeof(GetDateFunction));
                formatterTypes.Add("MELMETRO.FORMATTERS.GETUTCDATE", typeof(GetUtcDateFunction));
                formatterTypes.Add("MELMETRO.FORMATTERS.INDEXOF", typeof(IndexOfFunction));
                formatterTypes.Add("MELMETRO.FORMATTERS.ISDATE", typeof(IsDateFunction));
                formatterTypes.Add("MELMETRO.FORMATTERS.ISNULL", typeof(IsNullFunction));
                formatterTypes.Add("MELMETRO.FORMATTERS.JSON_EXTRACT", typeof(JsonExtractFunction));
                formatterTypes.Add("MELMETRO.FORMATTERS.LEFT", typeof(LeftFunction));
                formatterTypes.Add("MELMETRO.FORMATTERS.LEN", typeof(LenFunction));
                formatterTypes.Add("MELMETRO.FORMATTERS.LOG", typeof(LogFunction));
                formatterTypes.Add("MELMETRO.FORMATTERS.LOG10", typeof(Log10Function));
                formatterTypes.Add("MELMETRO.FORMATTERS.LOWER", typeof(LowerFunction));
                formatterTypes.Add("MELMETRO.FORMATTERS.LTRIM", typeof(LTrimFunction));
                formatterTypes.Add("MELMETRO.FORMATTERS.MONTH2", typeof(Month2Function));
                formatterTypes.Add("MELMETRO.FORMATTERS.NCHAR", typeof(NCharFunction));
                formatterTypes.Add("MELMETRO.FORMATTERS.PATINDEX", typeof(PatIndexFunction));
                formatterTypes.Add("MELMETRO.FORMATTERS.PI", typeof(PiFunction));
                formatterTypes.Add("MELMETRO.FORMATTERS.POWER", typeof(PowerFunction));
                formatterTypes.Add("MELMETRO.FORMATTERS.QUOTENAME", typeof(QuoteNameFunction));
                formatterTypes.Add("MELMETRO.FORMATTERS.RADIANS", typeof(RadiansFunction));
                formatterTypes.Add("MELMETRO.FORMATTERS.RAND2", typeof(Rand2Function));
                formatterTypes.Add("MELMETRO.FORMATTERS.REPLACE2", typeof(Replace2Function));
                formatterTypes.Add("MELMETRO.FORMATTERS.REPLICATE", typeof(ReplicateFunction));
                formatterTypes.Add("MELMETRO.FORMATTERS.REVERSE", typeof(ReverseFunction));
                formatterTypes.Add("MELMETRO.FORMATTERS.RIGHT", typeof(RightFunction));
                formatterTypes.Add("MELMETRO.FORMATTERS.ROUND2", typeof(Round2Function));
                formatterTypes.Add("MELMETRO.FORMATTERS.RTRIM", typeof(RTrimFunction));
                formatterTypes.Add("MELMETRO.FORMATTERS.SIGN", typeof(SignFunction));
                formatterTypes.Add("MELMETRO.FORMATTERS.SIN", typeof(SinFunction));
                formatterTypes.Add("MELMETRO.FORMATTERS.SMALLDATETIMEFROMPARTS", typeof(SmallDateTimeFromPartsFunction));
                formatterTypes.Add("MELMETRO.FORMATTERS.SOUNDEX", typeof(SoundexFunction));
                formatterTypes.Add("MELMETRO.FORMATTERS.SPACE", typeof(SpaceFunction));
                formatterTypes.Add("MELMETRO.FORMATTERS.SQRT2", typeof(Sqrt2Function));
                formatterTypes.Add("MELMETRO.FORMATTERS.SQUARE", typeof(SquareFunction));
                formatterTypes.Add("MELMETRO.FORMATTERS.STARTSWITH2", typeof(StartsWith2Function));
                formatterTypes.Add("MELMETRO.FORMATTERS.STR", typeof(StrFunction));
                formatterTypes.Add("MELMETRO.FORMATTERS.STUFF", typeof(StuffFunction));
                formatterTypes.Add("MELMETRO.FORMATTERS.SUBSTRING2", typeof(Substring2Function));
                formatterTypes.Add("MELMETRO.FORMATTERS.SYSDATETIME", typeof(SysDateTimeFunction));
                formatterTypes.Add("MELMETRO.FORMATTERS.SYSUTCDATETIME", typeof(SysUtcDateTimeFunction));
                formatterTypes.Add("MELMETRO.FORMATTERS.TAN", typeof(TanFunction));
                formatterTypes.Add("MELMETRO.FORMATTERS.TIMEFROMPARTS", typeof(TimeFromPartsFunction));
                formatterTypes.Add("MELMETRO.FORMATTERS.TRIM2", typeof(Trim2Function));
                formatterTypes.Add("MELMETRO.FORMATTERS.TOSTRING", typeof(ToStringFunction));
                formatterTypes.Add("MELMETRO.FORMATTERS.UNICODE", typeof(UnicodeFunction));
                formatterTypes.Add("MELMETRO.FORMATTERS.UPPER", typeof(UpperFunction));
                formatterTypes.Add("MELMETRO.FORMATTERS.XML_EXTRACT", typeof(XmlExtractFunction));
                formatterTypes.Add("MELMETRO.FORMATTERS.YEAR2", typeof(Year2Function));
            }
            // Only names missing here reach FormatterRegistry2, so an entry here takes precedence
            // over one there with the same key.
            if (formatterTypes.ContainsKey(className))
            {
                return formatterTypes.get(className);
            }
            else
            {
                return FormatterRegistry2.GetFormatterType(className);
            }
        }
    }
}
