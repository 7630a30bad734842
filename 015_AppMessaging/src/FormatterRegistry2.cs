using App.Messaging;
using System;


namespace App.Messaging
{

	/// <summary>
	/// Maps the names of the built-in formatters to the types that implement them. The table is
	/// static, so it is filled once and then shared by every caller in the process.
	/// </summary>
	internal class FormatterRegistry2
	{ // FormatterLocator
		// Cache for the formatters
        
		private static KeyValueMap<string, Type> formatters;
		private static readonly object formattersLock = new object();


		// Retrieves the formatter type registered under 'name'
		public static Type GetFormatterType(string name)
		{
			// The table is built on the first call rather than up front, under a lock so that no
			// caller sees it partly filled. Every later call skips this block and only reads from
			// the map.
			lock (formattersLock)
			if (formatters == null)
			{
				// Every key has the form MELMETRO.FORMATTERS.<NAME> in upper case. A caller must
				// pass the name in exactly the form the map matches, or it gets null back.
				formatters = new KeyValueMap<string, Type>();
				// The entries are kept in alphabetical order of key. Keep each key unique: how A
				// treats a repeated key is decided by KeyValueMap, not here.
				formatters.A("MELMETRO.FORMATTERS.ABS", typeof(AbsoluteValueAttribute));
				formatters.A("MELMETRO.FORMATTERS.ADD", typeof(AddAttribute));
				formatters.A("MELMETRO.FORMATTERS.ADDSTYLE", typeof(StyleAttribute));
				formatters.A("MELMETRO.FORMATTERS.ALLOWNULL", typeof(AllowNullAttribute));
				formatters.A("MELMETRO.FORMATTERS.AND", typeof(AndAttribute));
				formatters.A("MELMETRO.FORMATTERS.ARRAYAVERAGE", typeof(ArrayAverageAttribute));
				formatters.A("MELMETRO.FORMATTERS.ARRAYFIND", typeof(ArrayFindFormatter));
				formatters.A("MELMETRO.FORMATTERS.ARRAYMAX", typeof(ArrayMaxFormatter));
				formatters.A("MELMETRO.FORMATTERS.ARRAYMEAN", typeof(ArrayAverageAttribute));
				formatters.A("MELMETRO.FORMATTERS.ARRAYMEDIAN", typeof(ArrayMedianFormatter));
				formatters.A("MELMETRO.FORMATTERS.ARRAYMIN", typeof(ArrayMinFormatter));
				formatters.A("MELMETRO.FORMATTERS.ARRAYMODE", typeof(ArrayModeFormatter));
				formatters.A("MELMETRO.FORMATTERS.ARRAYSUM", typeof(ArraySumFormatter));
				formatters.A("MELMETRO.FORMATTERS.AZURELINK", typeof(AzureLinkFormatter));
				// Encode and decode pairs are registered as separate keys with separate types.
				// Adding one direction does not add the other.
				formatters.A("MELMETRO.FORMATTERS.BASE64DECODE", typeof(Base64DecodeFormatter));
				formatters.A("MELMETRO.FORMATTERS.BASE64ENCODE", typeof(Base64EncodeFormatter));
				formatters.A("MELMETRO.FORMATTERS.CAPITALIZE", typeof(CapitalizeFormatter));
				formatters.A("MELMETRO.FORMATTERS.CAPITALIZEALL", typeof(CapitalizeAllFormatter));
				formatters.A("MELMETRO.FORMATTERS.CAPTCHA", typeof(CaptchaFormatter));
				formatters.A("MELMETRO.FORMATTERS.CEILING", typeof(CeilingFormatter));
				formatters.A("MELMETRO.FORMATTERS.CENTER", typeof(CenterFormatter));
				formatters.A("MELMETRO.FORMATTERS.CHECKSUM", typeof(ChecksumFormatter));
				formatters.A("MELMETRO.FORMATTERS.COMPARE", typeof(CompareFormatter));
				formatters.A("MELMETRO.FORMATTERS.CONTAINS", typeof(ConditionEvaluator));
				formatters.A("MELMETRO.FORMATTERS.COUNT", typeof(CountFormatter));
				formatters.A("MELMETRO.FORMATTERS.CSVESCAPE", typeof(CsvEscapeFormatter));
				formatters.A("MELMETRO.FORMATTERS.CURRENCY", typeof(CurrencyFormatter));
				formatters.A("MELMETRO.FORMATTERS.DATE", typeof(DateTimeEvaluator));
				formatters.A("MELMETRO.FORMATTERS.DATEADD", typeof(DateAddFormatter));
				formatters.A("MELMETRO.FORMATTERS.DATEDIFF", typeof(DateDiffFormatter));
				formatters.A("MELMETRO.FORMATTERS.DAY", typeof(DayFormatter));
				formatters.A("MELMETRO.FORMATTERS.DAYOFWEEK", typeof(DayOfWeekFormatter));
				formatters.A("MELMETRO.FORMATTERS.DAYOFYEAR", typeof(DayOfYearFormatter));
				formatters.A("MELMETRO.FORMATTERS.DECIMAL", typeof(decimal));
				formatters.A("MELMETRO.FORMATTERS.DEF", typeof(DefFormatter));
				formatters.A("MELMETRO.FORMATTERS.DIRECTORY", typeof(GetDirNameFormatter));
				formatters.A("MELMETRO.FORMATTERS.DIREXISTS", typeof(DirExistsFormatter));
				formatters.A("MELMETRO.FORMATTERS.DIV", typeof(DivideFormatter));
				formatters.A("MELMETRO.FORMATTERS.DIVIDE", typeof(DivideFormatter));
				formatters.A("MELMETRO.FORMATTERS.EMPTY", typeof(EmptyFormatter));
				formatters.A("MELMETRO.FORMATTERS.ENDSWITH", typeof(EndsWithFormatter));
				formatters.A("MELMETRO.FORMATTERS.EQUALS", typeof(IsEqualFormatter));
				formatters.A("MELMETRO.FORMATTERS.ESCAPECHARACTER", typeof(EscapeCharacterFormatter));
				formatters.A("MELMETRO.FORMATTERS.EXPANDTABS", typeof(ExpandTabsFormatter));
				formatters.A("MELMETRO.FORMATTERS.EXPR", typeof(ExpressionFunction));
				// Names such as FILECTIME and GETFILECTIME are distinct keys bound to distinct
				// types. Each name resolves only to its own entry.
				formatters.A("MELMETRO.FORMATTERS.FILECTIME", typeof(GetFileCTimeFormatter));
				formatters.A("MELMETRO.FORMATTERS.FILEEXISTS", typeof(FileExistsFormatter));
				formatters.A("MELMETRO.FORMATTERS.FILEEXT", typeof(GetFileExtFormatter));
				formatters.A("MELMETRO.FORMATTERS.FILEMTIME", typeof(GetFileMTimeFormatter));
				formatters.A("MELMETRO.FORMATTERS.FILENAME", typeof(GetFileNameFormatter));
				formatters.A("MELMETRO.FORMATTERS.FILESIZE", typeof(GetFileSizeFormatter));
				formatters.A("MELMETRO.FORMATTERS.FILETIMENOW", typeof(FileTimeNowFormatter));
				formatters.A("MELMETRO.FORMATTERS.FIND", typeof(StringSearcher));
				formatters.A("MELMETRO.FORMATTERS.FLATTENXML", typeof(XmlFlattener));
				formatters.A("MELMETRO.FORMATTERS.FLOOR", typeof(FloorFormatter));
				formatters.A("MELMETRO.FORMATTERS.FROMFILETIME", typeof(FromFileTimeFormatter));
				formatters.A("MELMETRO.FORMATTERS.FULLPATH", typeof(GetFullPathFormatter));
				formatters.A("MELMETRO.FORMATTERS.GETCWD", typeof(GetCwdFormatter));
				formatters.A("MELMETRO.FORMATTERS.GETDIRNAME", typeof(GetDirNameFormatter));
				formatters.A("MELMETRO.FORMATTERS.GETFILECTIME", typeof(GetFileCTimeFormatter));
				formatters.A("MELMETRO.FORMATTERS.GETFILEEXT", typeof(GetFileExtFormatter));
				formatters.A("MELMETRO.FORMATTERS.GETFILEMTIME", typeof(GetFileMTimeFormatter));
				formatters.A("MELMETRO.FORMATTERS.GETFILENAME", typeof(GetFileNameFormatter));
				formatters.A("MELMETRO.FORMATTERS.GETFILESIZE", typeof(GetFileSizeFormatter));
				formatters.A("MELMETRO.FORMATTERS.GETFULLPATH", typeof(GetFullPathFormatter));
				formatters.A("MELMETRO.FORMATTERS.GETLENGTH", typeof(LengthFormatter));
				formatters.A("MELMETRO.FORMATTERS.GETROOTPATH", typeof(GetRootPathFormatter));
				formatters.A("MELMETRO.FORMATTERS.GOOGLEMETER", typeof(GoogleMeterFormatter));
				formatters.A("MELMETRO.FORMATTERS.GOOGLEQRCODE", typeof(GoogleQrCodeFormatter));
				formatters.A("MELMETRO.FORMATTERS.GREATERTHAN", typeof(IsGreaterFormatter));
				formatters.A("MELMETRO.FORMATTERS.GUID", typeof(GuidFormatter));
				formatters.A("MELMETRO.FORMATTERS.HIGHLIGHT", typeof(HighlightFormatter));
				formatters.A("MELMETRO.FORMATTERS.HIGHLIGHTWORD", typeof(HighlightWordFormatter));
				formatters.A("MELMETRO.FORMATTERS.HTMLDECODE", typeof(HtmlDecodeFormatter));
				formatters.A("MELMETRO.FORMATTERS.HTMLENCODE", typeof(HtmlEncodeFormatter));
				// The IF*, IS* and comparison names each stand for a separate registration. A
				// near-synonym, for example ISALPHA and ISALPHABETIC, is not an alias of the
				// other.
				formatters.A("MELMETRO.FORMATTERS.IFEQUAL", typeof(IfEqualFormatter));
				formatters.A("MELMETRO.FORMATTERS.IFMATCHES", typeof(RegexMatchFormatter));
				formatters.A("MELMETRO.FORMATTERS.IFTRUE", typeof(IfTrueFormatter));
				formatters.A("MELMETRO.FORMATTERS.IMPLODE", typeof(ImplodeFormatter));
				formatters.A("MELMETRO.FORMATTERS.INSERT", typeof(InsertFormatter));
				formatters.A("MELMETRO.FORMATTERS.ISALPHA", typeof(IsAlphaFormatter));
				formatters.A("MELMETRO.FORMATTERS.ISALPHABETIC", typeof(IsAlphaFormatter));
				formatters.A("MELMETRO.FORMATTERS.ISALPHANUM", typeof(IsAlphaNumFormatter));
				formatters.A("MELMETRO.FORMATTERS.ISALPHANUMERIC", typeof(IsAlphaNumFormatter));
				formatters.A("MELMETRO.FORMATTERS.ISBETWEEN", typeof(IsBetweenFormatter));
				formatters.A("MELMETRO.FORMATTERS.ISCHILD", typeof(IsChildFormatter));
				formatters.A("MELMETRO.FORMATTERS.ISDIGIT", typeof(IsDigitFormatter));
				formatters.A("MELMETRO.FORMATTERS.ISEQUAL", typeof(IsEqualFormatter));
				formatters.A("MELMETRO.FORMATTERS.ISGREATER", typeof(IsGreaterFormatter));
				formatters.A("MELMETRO.FORMATTERS.ISLEAP", typeof(IsLeapFormatter));
				formatters.A("MELMETRO.FORMATTERS.ISLESS", typeof(IsLessFormatter));
				formatters.A("MELMETRO.FORMATTERS.ISLOWER", typeof(IsLowerFormatter));
				formatters.A("MELMETRO.FORMATTERS.ISNUMERIC", typeof(IsNumericFormatter));
				formatters.A("MELMETRO.FORMATTERS.ISSPACE", typeof(IsSpaceFormatter));
				formatters.A("MELMETRO.FORMATTERS.ISUPPER", typeof(IsUpperFormatter));
				formatters.A("MELMETRO.FORMATTERS.JOIN", typeof(ImplodeFormatter));
				formatters.A("MELMETRO.FORMATTERS.JSESCAPE", typeof(JsEscapeFormatter));
				formatters.A("MELMETRO.FORMATTERS.JSONESCAPE", typeof(JsonEscapeFormatter));
				formatters.A("MELMETRO.FORMATTERS.JUST", typeof(LJustFormatter));
				formatters.A("MELMETRO.FORMATTERS.LESSTHAN", typeof(IsLessFormatter));
				// Types are bound by typeof, so renaming or removing an implementing class breaks
				// this table at compile time rather than at lookup.
				formatters.A("MELMETRO.FORMATTERS.LFIND", typeof(StringSearcher));
				formatters.A("MELMETRO.FORMATTERS.LJUST", typeof(LJustFormatter));
				formatters.A("MELMETRO.FORMATTERS.LSPLIT", typeof(LSplitFormatter));
				formatters.A("MELMETRO.FORMATTERS.MATCH", typeof(MatchFormatter));
				formatters.A("MELMETRO.FORMATTERS.MATHADD", typeof(AddAttribute));
				formatters.A("MELMETRO.FORMATTERS.MATHMOD", typeof(ModulusFormatter));
				formatters.A("MELMETRO.FORMATTERS.MATHPOW", typeof(PowFormatter));
				formatters.A("MELMETRO.FORMATTERS.MATHROUND", typeof(RoundFormatter));
				formatters.A("MELMETRO.FORMATTERS.MATHSUB", typeof(SubtractFormatter));
				formatters.A("MELMETRO.FORMATTERS.MD5HASH", typeof(Md5HashFormatter));
				formatters.A("MELMETRO.FORMATTERS.MODULUS", typeof(ModulusFormatter));
				formatters.A("MELMETRO.FORMATTERS.MONTH", typeof(MonthFormatter));
				formatters.A("MELMETRO.FORMATTERS.MULTIPLY", typeof(MultiplyFormatter));
				formatters.A("MELMETRO.FORMATTERS.NOTEQUALS", typeof(NotEqualsFormatter));
				formatters.A("MELMETRO.FORMATTERS.NOW", typeof(DateTimeEvaluator));
				formatters.A("MELMETRO.FORMATTERS.NOWHITESPACE", typeof(NoWhitespaceFormatter));
				formatters.A("MELMETRO.FORMATTERS.OR", typeof(OrFormatter));
				formatters.A("MELMETRO.FORMATTERS.PATHCOMBINE", typeof(PathCombineFormatter));
				formatters.A("MELMETRO.FORMATTERS.PERCENTAGE", typeof(PercentageFormatter));
				formatters.A("MELMETRO.FORMATTERS.PLATFORM", typeof(PlatformFormatter));
				formatters.A("MELMETRO.FORMATTERS.POW", typeof(PowFormatter));
				formatters.A("MELMETRO.FORMATTERS.PRINT", typeof(PrintFormatter));
				formatters.A("MELMETRO.FORMATTERS.PSVESCAPE", typeof(PsvEscapeFormatter));
				formatters.A("MELMETRO.FORMATTERS.RAND", typeof(RandFormatter));
				formatters.A("MELMETRO.FORMATTERS.RANDOM", typeof(RandomFormatter));
				formatters.A("MELMETRO.FORMATTERS.RANDOMTEXT", typeof(RandomTextFormatter));
				formatters.A("MELMETRO.FORMATTERS.READABLESIZE", typeof(ReadableSizeFormatter));
				formatters.A("MELMETRO.FORMATTERS.REGEX", typeof(MatchFormatter));
				formatters.A("MELMETRO.FORMATTERS.REGEXMATCH", typeof(RegexMatchFormatter));
				formatters.A("MELMETRO.FORMATTERS.REGEXREPLACE", typeof(RegexReplaceFormatter));
				formatters.A("MELMETRO.FORMATTERS.REMOVE", typeof(RemoveFormatter));
				formatters.A("MELMETRO.FORMATTERS.REPLACE", typeof(ReplaceFormatter));
				formatters.A("MELMETRO.FORMATTERS.RFIND", typeof(RFindFormatter));
				formatters.A("MELMETRO.FORMATTERS.RJUST", typeof(RJustFormatter));
				formatters.A("MELMETRO.FORMATTERS.ROOTPATH", typeof(GetRootPathFormatter));
				formatters.A("MELMETRO.FORMATTERS.ROUND", typeof(RoundFormatter));
				formatters.A("MELMETRO.FORMATTERS.RSPLIT", typeof(RSplitFormatter));
				formatters.A("MELMETRO.FORMATTERS.RSUBSTRING", typeof(RSubstringFormatter));
				formatters.A("MELMETRO.FORMATTERS.SHA1HASH", typeof(Sha1HashFormatter));
				formatters.A("MELMETRO.FORMATTERS.SPLIT", typeof(SplitFormatter));
				formatters.A("MELMETRO.FORMATTERS.SQLESCAPE", typeof(SqlEscapeFormatter));
				formatters.A("MELMETRO.FORMATTERS.SQRT", typeof(SqrtFormatter));
				formatters.A("MELMETRO.FORMATTERS.STARTSWITH", typeof(StartsWithEvaluator));
				formatters.A("MELMETRO.FORMATTERS.STRIPHTML", typeof(StripHtmlFormatter));
				formatters.A("MELMETRO.FORMATTERS.SUBSTRING", typeof(SubstringFormatter));
				formatters.A("MELMETRO.FORMATTERS.SUBTRACT", typeof(SubtractFormatter));
				formatters.A("MELMETRO.FORMATTERS.TOALPHA", typeof(ToAlphaFormatter));
				formatters.A("MELMETRO.FORMATTERS.TOALPHANUM", typeof(ToAlphaNumFormatter));
				formatters.A("MELMETRO.FORMATTERS.TOANCHOR", typeof(ToAnchorFormatter));
				formatters.A("MELMETRO.FORMATTERS.TOBOLD", typeof(ToBoldFormatter));
				formatters.A("MELMETRO.FORMATTERS.TODATE", typeof(ToDateFormatter));
				formatters.A("MELMETRO.FORMATTERS.TOFILENAME", typeof(ToFileNameFormatter));
				formatters.A("MELMETRO.FORMATTERS.TOFILETIME", typeof(ToFileTimeFormatter));
				formatters.A("MELMETRO.FORMATTERS.TOITALIC", typeof(ToItalicFormatter));
				formatters.A("MELMETRO.FORMATTERS.TOLINK", typeof(ToAnchorFormatter));
				formatters.A("MELMETRO.FORMATTERS.TOLOWER", typeof(ToLowerFormatter));
				formatters.A("MELMETRO.FORMATTERS.TOMAILTO", typeof(ToMailtoFormatter));
				formatters.A("MELMETRO.FORMATTERS.TOMONTH", typeof(ToMonthFormatter));
				formatters.A("MELMETRO.FORMATTERS.TORADIX", typeof(ToRadixFormatter));
				formatters.A("MELMETRO.FORMATTERS.TOUPPER", typeof(ToUpperFormatter));
				// From here on the entries use descriptively named classes. They are looked up the
				// same way as the others.
				formatters.A("MELMETRO.FORMATTERS.TOUTC", typeof(ToUtcFormatter));
				formatters.A("MELMETRO.FORMATTERS.TRIM", typeof(TrimFormatter));
				formatters.A("MELMETRO.FORMATTERS.TRIMEND", typeof(TrimEndFormatter));
				formatters.A("MELMETRO.FORMATTERS.TRIMSTART", typeof(TrimStartFormatter));
				formatters.A("MELMETRO.FORMATTERS.TRUNCATE", typeof(TruncateFormatter));
				formatters.A("MELMETRO.FORMATTERS.TSVESCAPE", typeof(TsvEscapeFormatter));
				formatters.A("MELMETRO.FORMATTERS.URLDECODE", typeof(UrlDecodeFormatter));
				formatters.A("MELMETRO.FORMATTERS.URLENCODE", typeof(UrlEncodeFormatter));
				formatters.A("MELMETRO.FORMATTERS.UTCNOW", typeof(UtcNowFormatter));
				formatters.A("MELMETRO.FORMATTERS.WEEKDAY", typeof(WeekdayFormatter));
				formatters.A("MELMETRO.FORMATTERS.WORDWRAP", typeof(WordWrapFormatter));
				formatters.A("MELMETRO.FORMATTERS.XMLDECODE", typeof(XmlDecodeFormatter));
				formatters.A("MELMETRO.FORMATTERS.XMLENCODE", typeof(XmlEncodeFormatter));
				formatters.A("MELMETRO.FORMATTERS.YEAR", typeof(YearFormatter));
				formatters.A("MELMETRO.FORMATTERS.YUIBUTTON", typeof(YuiButtonFormatter));
				formatters.A("MELMETRO.FORMATTERS.YUIDATEPICKER", typeof(YuiDatePickerFormatter));
				formatters.A("MELMETRO.FORMATTERS.YUIRTE", typeof(RichTextEditorRenderer));
			} // if (formatters == null)
			// The key is checked first so that a name that was never registered returns null and
			// does not rely on how r treats a missing key.
			if (formatters.ContainsKey(name))
			{
				return formatters.r(name);
			}
			// Callers must handle null, which means "no built-in formatter by this name".
			return null;
		}
	}

}
