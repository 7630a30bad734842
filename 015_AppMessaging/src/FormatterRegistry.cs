/*
 * Maps formatter class names to the .NET types that implement them, looking each name up in a
 * static table and passing any name the table lacks to FormatterRegistry2.GetFormatterType. The
 * table is filled once, on the first call to ResolveFormatterType, and is only read afterwards.
 * Callers get back a Type, not an instance, so creating and using the formatter is up to them.
 * Keys are matched as exact strings, so a caller must pass the full prefixed name exactly as it
 * appears in the table.
 */
using System;

namespace App.Messaging
{
    /// <summary>
    /// Has only static members and never creates an instance, so all callers in the process share
    /// one lookup table.
    /// </summary>
    internal class FormatterRegistry
    {
        /// <summary>
        /// Stays null until the first ResolveFormatterType call and then holds every built-in
        /// name-to-type pair. It is assigned only inside the lock, and the null check is also made
        /// under that lock, so code that reads it after the lock sees either null or the finished
        /// table.
        /// </summary>
        private static KeyValueMap<String, System.Type> formatterTypes;
        /// <summary>
        /// A private lock object, so no outside code can lock on it and stall the table's first
        /// fill.
        /// </summary>
        private static readonly object formatterTypesLock = new object();

        /// <summary>
        /// Resolves a name in two steps: the built-in table first, then FormatterRegistry2 as a
        /// fallback. For example, the key ending in COS returns CosFunction2, while a name ending
        /// in ABS with no trailing 2 is not a key here, so it goes to the fallback. What the
        /// fallback returns for a name it also lacks is its own rule.
        /// </summary>
        public static System.Type ResolveFormatterType(String className)
        {
            // The table is built lazily on first call. The null check and fill are
            // synchronized, so only one caller builds it and others wait until it is complete.
            lock (formatterTypesLock)
            if (formatterTypes == null)
            {
                // The field is assigned before the entries are added. Other callers still cannot
                // see the partial table, because each of them must first take the same lock to
                // make its own null check.
                formatterTypes = new KeyValueMap<String, System.Type>();
                // Several keys end in a 2 and several type names differ from their keys. A caller
                // must use the key exactly as written here, because a different spelling misses
                // the table and falls through to FormatterRegistry2.
                formatterTypes.Add("MELMETRO.FORMATTERS.ABS2", typeof(AbsFunction));
                formatterTypes.Add("MELMETRO.FORMATTERS.ACOS", typeof(AcosFunction));
                formatterTypes.Add("MELMETRO.FORMATTERS.ASCII", typeof(AsciiFunction));
                formatterTypes.Add("MELMETRO.FORMATTERS.ASIN", typeof(AsinFunction));
                formatterTypes.Add("MELMETRO.FORMATTERS.ATAN", typeof(AtanFunction));
                formatterTypes.Add("MELMETRO.FORMATTERS.ATN2", typeof(Atan2Function));
                formatterTypes.Add("MELMETRO.FORMATTERS.CEILING2", typeof(CeilingFunction));
                formatterTypes.Add("MELMETRO.FORMATTERS.CHAR2", typeof(CharFunction));
                formatterTypes.Add("MELMETRO.FORMATTERS.CHARINDEX", typeof(CharIndexFunction2));
                formatterTypes.Add("MELMETRO.FORMATTERS.CONCAT", typeof(ConcatFunction2));
                formatterTypes.Add("MELMETRO.FORMATTERS.CONTAINS2", typeof(ContainsFunction2));
                formatterTypes.Add("MELMETRO.FORMATTERS.COS", typeof(CosFunction2));
                formatterTypes.Add("MELMETRO.FORMATTERS.COT", typeof(CotFunction2));
                formatterTypes.Add("MELMETRO.FORMATTERS.CURRENT_DATE", typeof(CurrentDateFunction2));
                formatterTypes.Add("MELMETRO.FORMATTERS.CURRENT_TIMESTAMP", typeof(CurrentTimestampFunction2));
                formatterTypes.Add("MELMETRO.FORMATTERS.DATEADD2", typeof(DateAddFunction2));
                formatterTypes.Add("MELMETRO.FORMATTERS.DATEDIFF2", typeof(DateDiffFunction2));
                formatterTypes.Add("MELMETRO.FORMATTERS.DATEFROMPARTS", typeof(DateFromPartsFunction2));
                formatterTypes.Add("MELMETRO.FORMATTERS.DATENAME", typeof(DateNameFunction2));
                formatterTypes.Add("MELMETRO.FORMATTERS.DATEPART", typeof(DatePartFunction2));
                formatterTypes.Add("MELMETRO.FORMATTERS.DATETIME2FROMPARTS", typeof(DateTime2FromPartsFunction));
                formatterTypes.Add("MELMETRO.FORMATTERS.DATETIMEFROMPARTS", typeof(DateTimeFromPartsFunction));
                formatterTypes.Add("MELMETRO.FORMATTERS.DAY2", typeof(DayFunction));
                formatterTypes.Add("MELMETRO.FORMATTERS.DEGREES", typeof(DegreesFunction));
                formatterTypes.Add("MELMETRO.FORMATTERS.EOMONTH", typeof(EomonthFunction));
                formatterTypes.Add("MELMETRO.FORMATTERS.ENDSWITH2", typeof(EndsWithFunction));
                formatterTypes.Add("MELMETRO.FORMATTERS.EXP", typeof(ExpFunction));
                formatterTypes.Add("MELMETRO.FORMATTERS.EXPR2", typeof(ExpressionFunction));
                formatterTypes.Add("MELMETRO.FORMATTERS.FLOOR2", typeof(Floor2));
                formatterTypes.Add("MELMETRO.FORMATTERS.FORMAT", typeof(Format));
                formatterTypes.Add("MELMETRO.FORMATTERS.GETDATE", typeof(GetDate));
                formatterTypes.Add("MELMETRO.FORMATTERS.GETUTCDATE", typeof(GetUtcDate));
                formatterTypes.Add("MELMETRO.FORMATTERS.INDEXOF", typeof(IndexOf));
                formatterTypes.Add("MELMETRO.FORMATTERS.ISDATE", typeof(IsDate));
                formatterTypes.Add("MELMETRO.FORMATTERS.ISNULL", typeof(IsNullFunction));
                formatterTypes.Add("MELMETRO.FORMATTERS.JSON_EXTRACT", typeof(JsonExtractFunction));
                formatterTypes.Add("MELMETRO.FORMATTERS.LEFT", typeof(LeftFunction3));
                formatterTypes.Add("MELMETRO.FORMATTERS.LEN", typeof(LenFunction));
                formatterTypes.Add("MELMETRO.FORMATTERS.LOG", typeof(LogFunction2));
                formatterTypes.Add("MELMETRO.FORMATTERS.LOG10", typeof(Log10Function2));
                formatterTypes.Add("MELMETRO.FORMATTERS.LOWER", typeof(LowerFunction2));
                formatterTypes.Add("MELMETRO.FORMATTERS.LTRIM", typeof(LtrimFunction));
                formatterTypes.Add("MELMETRO.FORMATTERS.MONTH2", typeof(MonthFunction2));
                formatterTypes.Add("MELMETRO.FORMATTERS.NCHAR", typeof(NcharFunction));
                formatterTypes.Add("MELMETRO.FORMATTERS.PATINDEX", typeof(PatindexFunction));
                formatterTypes.Add("MELMETRO.FORMATTERS.PI", typeof(PiFunction2));
                formatterTypes.Add("MELMETRO.FORMATTERS.POWER", typeof(PowerFunction2));
                formatterTypes.Add("MELMETRO.FORMATTERS.QUOTENAME", typeof(QuotenameFunction));
                formatterTypes.Add("MELMETRO.FORMATTERS.RADIANS", typeof(RadiansFunction2));
                formatterTypes.Add("MELMETRO.FORMATTERS.RAND2", typeof(RandFunction));
                formatterTypes.Add("MELMETRO.FORMATTERS.REPLACE2", typeof(ReplaceFunction2));
                formatterTypes.Add("MELMETRO.FORMATTERS.REPLICATE", typeof(ReplicateFunction));
                formatterTypes.Add("MELMETRO.FORMATTERS.REVERSE", typeof(ReverseFunction2));
                formatterTypes.Add("MELMETRO.FORMATTERS.RIGHT", typeof(LeftFunction2));
                formatterTypes.Add("MELMETRO.FORMATTERS.ROUND2", typeof(RoundFunction2));
                formatterTypes.Add("MELMETRO.FORMATTERS.RTRIM", typeof(RightTrimFunction));
                formatterTypes.Add("MELMETRO.FORMATTERS.SIGN", typeof(SignFunction2));
                formatterTypes.Add("MELMETRO.FORMATTERS.SIN", typeof(SineFunction));
                formatterTypes.Add("MELMETRO.FORMATTERS.SMALLDATETIMEFROMPARTS", typeof(SmallDateTimeFromPartsFunction));
                formatterTypes.Add("MELMETRO.FORMATTERS.SOUNDEX", typeof(SoundexFunction2));
                formatterTypes.Add("MELMETRO.FORMATTERS.SPACE", typeof(SpaceFunction2));
                formatterTypes.Add("MELMETRO.FORMATTERS.SQRT2", typeof(SquareRootFunction));
                formatterTypes.Add("MELMETRO.FORMATTERS.SQUARE", typeof(SquareFunction2));
                formatterTypes.Add("MELMETRO.FORMATTERS.STARTSWITH2", typeof(StartsWithFunction2));
                formatterTypes.Add("MELMETRO.FORMATTERS.STR", typeof(StrFunction2));
                formatterTypes.Add("MELMETRO.FORMATTERS.STUFF", typeof(StuffFunction2));
                formatterTypes.Add("MELMETRO.FORMATTERS.SUBSTRING2", typeof(SubstringFunction2));
                formatterTypes.Add("MELMETRO.FORMATTERS.SYSDATETIME", typeof(SysDateTimeFunction2));
                formatterTypes.Add("MELMETRO.FORMATTERS.SYSUTCDATETIME", typeof(SysUtcDateTimeFunction2));
                formatterTypes.Add("MELMETRO.FORMATTERS.TAN", typeof(TangentFunction));
                formatterTypes.Add("MELMETRO.FORMATTERS.TIMEFROMPARTS", typeof(TimeFromPartsFunction));
                formatterTypes.Add("MELMETRO.FORMATTERS.TRIM2", typeof(TrimFunction));
                formatterTypes.Add("MELMETRO.FORMATTERS.TOSTRING", typeof(ToStringFunction));
                formatterTypes.Add("MELMETRO.FORMATTERS.UNICODE", typeof(UnicodeFunction));
                formatterTypes.Add("MELMETRO.FORMATTERS.UPPER", typeof(UpperFunction));
                formatterTypes.Add("MELMETRO.FORMATTERS.XML_EXTRACT", typeof(XmlExtractFunction));
                formatterTypes.Add("MELMETRO.FORMATTERS.YEAR2", typeof(YearFunction));
            }
            // This lookup runs after the lock is released. By then the table is complete and is
            // only read from then on.
            if (formatterTypes.ContainsKey(className))
            {
                return formatterTypes.get(className);
            }
            else
            {
                // Names missing from the built-in table are resolved by FormatterRegistry2, so
                // that class can supply extra formatters without any change to this table.
                return FormatterRegistry2.GetFormatterType(className);
            }
        }
    }
}
