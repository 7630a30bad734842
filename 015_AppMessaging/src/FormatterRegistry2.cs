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
				formatters.Put("MELMETRO.FORMATTERS.ABS", typeof(AbsoluteValueAttribute));
				formatters.Put("MELMETRO.FORMATTERS.ADD", typeof(AddAttribute));
				formatters.Put("MELMETRO.FORMATTERS.ADDSTYLE", typeof(StyleAttribute));
				formatters.Put("MELMETRO.FORMATTERS.ALLOWNULL", typeof(AllowNullAttribute));
				formatters.Put("MELMETRO.FORMATTERS.AND", typeof(AndAttribute));
				formatters.Put("MELMETRO.FORMATTERS.ARRAYAVERAGE", typeof(ArrayAverageAttribute));
				formatters.Put("MELMETRO.FORMATTERS.ARRAYFIND", typeof(ArrayFindFormatter));
				formatters.Put("MELMETRO.FORMATTERS.ARRAYMAX", typeof(ArrayMaxFormatter));
				formatters.Put("MELMETRO.FORMATTERS.ARRAYMEAN", typeof(ArrayAverageAttribute));
				formatters.Put("MELMETRO.FORMATTERS.ARRAYMEDIAN", typeof(ArrayMedianFormatter));
				formatters.Put("MELMETRO.FORMATTERS.ARRAYMIN", typeof(ArrayMinFormatter));
				formatters.Put("MELMETRO.FORMATTERS.ARRAYMODE", typeof(ArrayModeFormatter));
				formatters.Put("MELMETRO.FORMATTERS.ARRAYSUM", typeof(ArraySumFormatter));
				formatters.Put("MELMETRO.FORMATTERS.AZURELINK", typeof(AzureLinkFormatter));
				// Encode and decode pairs are registered as separate keys with separate types.
				// Adding one direction does not add the other.
				formatters.Put("MELMETRO.FORMATTERS.BASE64DECODE", typeof(Base64DecodeFormatter));
				formatters.Put("MELMETRO.FORMATTERS.BASE64ENCODE", typeof(Base64EncodeFormatter));
				formatters.Put("MELMETRO.FORMATTERS.CAPITALIZE", typeof(CapitalizeFormatter));
				formatters.Put("MELMETRO.FORMATTERS.CAPITALIZEALL", typeof(CapitalizeAllFormatter));
				formatters.Put("MELMETRO.FORMATTERS.CAPTCHA", typeof(CaptchaFormatter));
				formatters.Put("MELMETRO.FORMATTERS.CEILING", typeof(CeilingFormatter));
				formatters.Put("MELMETRO.FORMATTERS.CENTER", typeof(CenterFormatter));
				formatters.Put("MELMETRO.FORMATTERS.CHECKSUM", typeof(ChecksumFormatter));
				formatters.Put("MELMETRO.FORMATTERS.COMPARE", typeof(CompareFormatter));
				formatters.Put("MELMETRO.FORMATTERS.CONTAINS", typeof(ConditionEvaluator));
				formatters.Put("MELMETRO.FORMATTERS.COUNT", typeof(CountFormatter));
				formatters.Put("MELMETRO.FORMATTERS.CSVESCAPE", typeof(CsvEscapeFormatter));
				formatters.Put("MELMETRO.FORMATTERS.CURRENCY", typeof(CurrencyFormatter));
				formatters.Put("MELMETRO.FORMATTERS.DATE", typeof(DateTimeEvaluator));
				formatters.Put("MELMETRO.FORMATTERS.DATEADD", typeof(DateAddFormatter));
				formatters.Put("MELMETRO.FORMATTERS.DATEDIFF", typeof(DateDiffFormatter));
				formatters.Put("MELMETRO.FORMATTERS.DAY", typeof(DayFormatter));
				formatters.Put("MELMETRO.FORMATTERS.DAYOFWEEK", typeof(DayOfWeekFormatter));
				formatters.Put("MELMETRO.FORMATTERS.DAYOFYEAR", typeof(DayOfYearFormatter));
				formatters.Put("MELMETRO.FORMATTERS.DECIMAL", typeof(decimal));
				formatters.Put("MELMETRO.FORMATTERS.DEF", typeof(DefFormatter));
				formatters.Put("MELMETRO.FORMATTERS.DIRECTORY", typeof(GetDirNameFormatter));
				formatters.Put("MELMETRO.FORMATTERS.DIREXISTS", typeof(DirExistsFormatter));
				formatters.Put("MELMETRO.FORMATTERS.DIV", typeof(DivideFormatter));
				formatters.Put("MELMETRO.FORMATTERS.DIVIDE", typeof(DivideFormatter));
				formatters.Put("MELMETRO.FORMATTERS.EMPTY", typeof(EmptyFormatter));
				formatters.Put("MELMETRO.FORMATTERS.ENDSWITH", typeof(EndsWithFormatter));
				formatters.Put("MELMETRO.FORMATTERS.EQUALS", typeof(IsEqualFormatter));
				formatters.Put("MELMETRO.FORMATTERS.ESCAPECHARACTER", typeof(EscapeCharacterFormatter));
				formatters.Put("MELMETRO.FORMATTERS.EXPANDTABS", typeof(ExpandTabsFormatter));
				formatters.Put("MELMETRO.FORMATTERS.EXPR", typeof(ExpressionFunction));
				// Names such as FILECTIME and GETFILECTIME are distinct keys bound to distinct
				// types. Each name resolves only to its own entry.
				formatters.Put("MELMETRO.FORMATTERS.FILECTIME", typeof(GetFileCTimeFormatter));
				formatters.Put("MELMETRO.FORMATTERS.FILEEXISTS", typeof(FileExistsFormatter));
				formatters.Put("MELMETRO.FORMATTERS.FILEEXT", typeof(GetFileExtFormatter));
				formatters.Put("MELMETRO.FORMATTERS.FILEMTIME", typeof(GetFileMTimeFormatter));
				formatters.Put("MELMETRO.FORMATTERS.FILENAME", typeof(GetFileNameFormatter));
				formatters.Put("MELMETRO.FORMATTERS.FILESIZE", typeof(GetFileSizeFormatter));
				formatters.Put("MELMETRO.FORMATTERS.FILETIMENOW", typeof(FileTimeNowFormatter));
				formatters.Put("MELMETRO.FORMATTERS.FIND", typeof(StringSearcher));
				formatters.Put("MELMETRO.FORMATTERS.FLATTENXML", typeof(XmlFlattener));
				formatters.Put("MELMETRO.FORMATTERS.FLOOR", typeof(FloorFormatter));
				formatters.Put("MELMETRO.FORMATTERS.FROMFILETIME", typeof(FromFileTimeFormatter));
				formatters.Put("MELMETRO.FORMATTERS.FULLPATH", typeof(GetFullPathFormatter));
				formatters.Put("MELMETRO.FORMATTERS.GETCWD", typeof(GetCwdFormatter));
				formatters.Put("MELMETRO.FORMATTERS.GETDIRNAME", typeof(GetDirNameFormatter));
				formatters.Put("MELMETRO.FORMATTERS.GETFILECTIME", typeof(GetFileCTimeFormatter));
				formatters.Put("MELMETRO.FORMATTERS.GETFILEEXT", typeof(GetFileExtFormatter));
				formatters.Put("MELMETRO.FORMATTERS.GETFILEMTIME", typeof(GetFileMTimeFormatter));
				formatters.Put("MELMETRO.FORMATTERS.GETFILENAME", typeof(GetFileNameFormatter));
				formatters.Put("MELMETRO.FORMATTERS.GETFILESIZE", typeof(GetFileSizeFormatter));
				formatters.Put("MELMETRO.FORMATTERS.GETFULLPATH", typeof(GetFullPathFormatter));
				formatters.Put("MELMETRO.FORMATTERS.GETLENGTH", typeof(LengthFormatter));
				formatters.Put("MELMETRO.FORMATTERS.GETROOTPATH", typeof(GetRootPathFormatter));
				formatters.Put("MELMETRO.FORMATTERS.GOOGLEMETER", typeof(GoogleMeterFormatter));
				formatters.Put("MELMETRO.FORMATTERS.GOOGLEQRCODE", typeof(GoogleQrCodeFormatter));
				formatters.Put("MELMETRO.FORMATTERS.GREATERTHAN", typeof(IsGreaterFormatter));
				formatters.Put("MELMETRO.FORMATTERS.GUID", typeof(GuidFormatter));
				formatters.Put("MELMETRO.FORMATTERS.HIGHLIGHT", typeof(HighlightFormatter));
				formatters.Put("MELMETRO.FORMATTERS.HIGHLIGHTWORD", typeof(HighlightWordFormatter));
				formatters.Put("MELMETRO.FORMATTERS.HTMLDECODE", typeof(HtmlDecodeFormatter));
				formatters.Put("MELMETRO.FORMATTERS.HTMLENCODE", typeof(HtmlEncodeFormatter));
				// The IF*, IS* and comparison names each stand for a separate registration. A
				// near-synonym, for example ISALPHA and ISALPHABETIC, is not an alias of the
				// other.
				formatters.Put("MELMETRO.FORMATTERS.IFEQUAL", typeof(IfEqualFormatter));
				formatters.Put("MELMETRO.FORMATTERS.IFMATCHES", typeof(RegexMatchFormatter));
				formatters.Put("MELMETRO.FORMATTERS.IFTRUE", typeof(IfTrueFormatter));
				formatters.Put("MELMETRO.FORMATTERS.IMPLODE", typeof(ImplodeFormatter));
				formatters.Put("MELMETRO.FORMATTERS.INSERT", typeof(InsertFormatter));
				formatters.Put("MELMETRO.FORMATTERS.ISALPHA", typeof(IsAlphaFormatter));
				formatters.Put("MELMETRO.FORMATTERS.ISALPHABETIC", typeof(IsAlphaFormatter));
				formatters.Put("MELMETRO.FORMATTERS.ISALPHANUM", typeof(IsAlphaNumFormatter));
				formatters.Put("MELMETRO.FORMATTERS.ISALPHANUMERIC", typeof(IsAlphaNumFormatter));
				formatters.Put("MELMETRO.FORMATTERS.ISBETWEEN", typeof(IsBetweenFormatter));
				formatters.Put("MELMETRO.FORMATTERS.ISCHILD", typeof(IsChildFormatter));
				formatters.Put("MELMETRO.FORMATTERS.ISDIGIT", typeof(IsDigitFormatter));
				formatters.Put("MELMETRO.FORMATTERS.ISEQUAL", typeof(IsEqualFormatter));
				formatters.Put("MELMETRO.FORMATTERS.ISGREATER", typeof(IsGreaterFormatter));
				formatters.Put("MELMETRO.FORMATTERS.ISLEAP", typeof(IsLeapFormatter));
				formatters.Put("MELMETRO.FORMATTERS.ISLESS", typeof(IsLessFormatter));
				formatters.Put("MELMETRO.FORMATTERS.ISLOWER", typeof(IsLowerFormatter));
				formatters.Put("MELMETRO.FORMATTERS.ISNUMERIC", typeof(IsNumericFormatter));
				formatters.Put("MELMETRO.FORMATTERS.ISSPACE", typeof(IsSpaceFormatter));
				formatters.Put("MELMETRO.FORMATTERS.ISUPPER", typeof(IsUpperFormatter));
				formatters.Put("MELMETRO.FORMATTERS.JOIN", typeof(ImplodeFormatter));
				formatters.Put("MELMETRO.FORMATTERS.JSESCAPE", typeof(JsEscapeFormatter));
				formatters.Put("MELMETRO.FORMATTERS.JSONESCAPE", typeof(JsonEscapeFormatter));
				formatters.Put("MELMETRO.FORMATTERS.JUST", typeof(LJustFormatter));
				formatters.Put("MELMETRO.FORMATTERS.LESSTHAN", typeof(IsLessFormatter));
				// Types are bound by typeof, so renaming or removing an implementing class breaks
				// this table at compile time rather than at lookup.
				formatters.Put("MELMETRO.FORMATTERS.LFIND", typeof(StringSearcher));
				formatters.Put("MELMETRO.FORMATTERS.LJUST", typeof(LJustFormatter));
				formatters.Put("MELMETRO.FORMATTERS.LSPLIT", typeof(LSplitFormatter));
				formatters.Put("MELMETRO.FORMATTERS.MATCH", typeof(MatchFormatter));
				formatters.Put("MELMETRO.FORMATTERS.MATHADD", typeof(AddAttribute));
				formatters.Put("MELMETRO.FORMATTERS.MATHMOD", typeof(ModulusFormatter));
				formatters.Put("MELMETRO.FORMATTERS.MATHPOW", typeof(PowFormatter));
				formatters.Put("MELMETRO.FORMATTERS.MATHROUND", typeof(RoundFormatter));
				formatters.Put("MELMETRO.FORMATTERS.MATHSUB", typeof(SubtractFormatter));
				formatters.Put("MELMETRO.FORMATTERS.MD5HASH", typeof(Md5HashFormatter));
				formatters.Put("MELMETRO.FORMATTERS.MODULUS", typeof(ModulusFormatter));
				formatters.Put("MELMETRO.FORMATTERS.MONTH", typeof(MonthFormatter));
				formatters.Put("MELMETRO.FORMATTERS.MULTIPLY", typeof(MultiplyFormatter));
				formatters.Put("MELMETRO.FORMATTERS.NOTEQUALS", typeof(NotEqualsFormatter));
				formatters.Put("MELMETRO.FORMATTERS.NOW", typeof(DateTimeEvaluator));
				formatters.Put("MELMETRO.FORMATTERS.NOWHITESPACE", typeof(NoWhitespaceFormatter));
				formatters.Put("MELMETRO.FORMATTERS.OR", typeof(OrFormatter));
				formatters.Put("MELMETRO.FORMATTERS.PATHCOMBINE", typeof(PathCombineFormatter));
				formatters.Put("MELMETRO.FORMATTERS.PERCENTAGE", typeof(PercentageFormatter));
				formatters.Put("MELMETRO.FORMATTERS.PLATFORM", typeof(PlatformFormatter));
				formatters.Put("MELMETRO.FORMATTERS.POW", typeof(PowFormatter));
				formatters.Put("MELMETRO.FORMATTERS.PRINT", typeof(PrintFormatter));
				formatters.Put("MELMETRO.FORMATTERS.PSVESCAPE", typeof(PsvEscapeFormatter));
				formatters.Put("MELMETRO.FORMATTERS.RAND", typeof(RandFormatter));
				formatters.Put("MELMETRO.FORMATTERS.RANDOM", typeof(RandomFormatter));
				formatters.Put("MELMETRO.FORMATTERS.RANDOMTEXT", typeof(RandomTextFormatter));
				formatters.Put("MELMETRO.FORMATTERS.READABLESIZE", typeof(ReadableSizeFormatter));
				formatters.Put("MELMETRO.FORMATTERS.REGEX", typeof(MatchFormatter));
				formatters.Put("MELMETRO.FORMATTERS.REGEXMATCH", typeof(RegexMatchFormatter));
				formatters.Put("MELMETRO.FORMATTERS.REGEXREPLACE", typeof(RegexReplaceFormatter));
				formatters.Put("MELMETRO.FORMATTERS.REMOVE", typeof(RemoveFormatter));
				formatters.Put("MELMETRO.FORMATTERS.REPLACE", typeof(ReplaceFormatter));
				formatters.Put("MELMETRO.FORMATTERS.RFIND", typeof(RFindFormatter));
				formatters.Put("MELMETRO.FORMATTERS.RJUST", typeof(RJustFormatter));
				formatters.Put("MELMETRO.FORMATTERS.ROOTPATH", typeof(GetRootPathFormatter));
				formatters.Put("MELMETRO.FORMATTERS.ROUND", typeof(RoundFormatter));
				formatters.Put("MELMETRO.FORMATTERS.RSPLIT", typeof(RSplitFormatter));
				formatters.Put("MELMETRO.FORMATTERS.RSUBSTRING", typeof(RSubstringFormatter));
				formatters.Put("MELMETRO.FORMATTERS.SHA1HASH", typeof(Sha1HashFormatter));
				formatters.Put("MELMETRO.FORMATTERS.SPLIT", typeof(SplitFormatter));
				formatters.Put("MELMETRO.FORMATTERS.SQLESCAPE", typeof(SqlEscapeFormatter));
				formatters.Put("MELMETRO.FORMATTERS.SQRT", typeof(SqrtFormatter));
				formatters.Put("MELMETRO.FORMATTERS.STARTSWITH", typeof(StartsWithEvaluator));
				formatters.Put("MELMETRO.FORMATTERS.STRIPHTML", typeof(StripHtmlFormatter));
				formatters.Put("MELMETRO.FORMATTERS.SUBSTRING", typeof(SubstringFormatter));
				formatters.Put("MELMETRO.FORMATTERS.SUBTRACT", typeof(SubtractFormatter));
				formatters.Put("MELMETRO.FORMATTERS.TOALPHA", typeof(ToAlphaFormatter));
				formatters.Put("MELMETRO.FORMATTERS.TOALPHANUM", typeof(ToAlphaNumFormatter));
				formatters.Put("MELMETRO.FORMATTERS.TOANCHOR", typeof(ToAnchorFormatter));
				formatters.Put("MELMETRO.FORMATTERS.TOBOLD", typeof(ToBoldFormatter));
				formatters.Put("MELMETRO.FORMATTERS.TODATE", typeof(ToDateFormatter));
				formatters.Put("MELMETRO.FORMATTERS.TOFILENAME", typeof(ToFileNameFormatter));
				formatters.Put("MELMETRO.FORMATTERS.TOFILETIME", typeof(ToFileTimeFormatter));
				formatters.Put("MELMETRO.FORMATTERS.TOITALIC", typeof(ToItalicFormatter));
				formatters.Put("MELMETRO.FORMATTERS.TOLINK", typeof(ToAnchorFormatter));
				formatters.Put("MELMETRO.FORMATTERS.TOLOWER", typeof(ToLowerFormatter));
				formatters.Put("MELMETRO.FORMATTERS.TOMAILTO", typeof(ToMailtoFormatter));
				formatters.Put("MELMETRO.FORMATTERS.TOMONTH", typeof(ToMonthFormatter));
				formatters.Put("MELMETRO.FORMATTERS.TORADIX", typeof(ToRadixFormatter));
				formatters.Put("MELMETRO.FORMATTERS.TOUPPER", typeof(ToUpperFormatter));
				// From here on the entries use descriptively named classes. They are looked up the
				// same way as the others.
				formatters.Put("MELMETRO.FORMATTERS.TOUTC", typeof(ToUtcFormatter));
				formatters.Put("MELMETRO.FORMATTERS.TRIM", typeof(TrimFormatter));
				formatters.Put("MELMETRO.FORMATTERS.TRIMEND", typeof(TrimEndFormatter));
				formatters.Put("MELMETRO.FORMATTERS.TRIMSTART", typeof(TrimStartFormatter));
				formatters.Put("MELMETRO.FORMATTERS.TRUNCATE", typeof(TruncateFormatter));
				formatters.Put("MELMETRO.FORMATTERS.TSVESCAPE", typeof(TsvEscapeFormatter));
				formatters.Put("MELMETRO.FORMATTERS.URLDECODE", typeof(UrlDecodeFormatter));
				formatters.Put("MELMETRO.FORMATTERS.URLENCODE", typeof(UrlEncodeFormatter));
				formatters.Put("MELMETRO.FORMATTERS.UTCNOW", typeof(UtcNowFormatter));
				formatters.Put("MELMETRO.FORMATTERS.WEEKDAY", typeof(WeekdayFormatter));
				formatters.Put("MELMETRO.FORMATTERS.WORDWRAP", typeof(WordWrapFormatter));
				formatters.Put("MELMETRO.FORMATTERS.XMLDECODE", typeof(XmlDecodeFormatter));
				formatters.Put("MELMETRO.FORMATTERS.XMLENCODE", typeof(XmlEncodeFormatter));
				formatters.Put("MELMETRO.FORMATTERS.YEAR", typeof(YearFormatter));
				formatters.Put("MELMETRO.FORMATTERS.YUIBUTTON", typeof(YuiButtonFormatter));
				formatters.Put("MELMETRO.FORMATTERS.YUIDATEPICKER", typeof(YuiDatePickerFormatter));
				formatters.Put("MELMETRO.FORMATTERS.YUIRTE", typeof(RichTextEditorRenderer));
			} // if (formatters == null)
			// The key is checked first so that a name that was never registered returns null and
			// does not rely on how r treats a missing key.
			if (formatters.ContainsKey(name))
			{
				return formatters.Get(name);
			}
			// Callers must handle null, which means "no built-in formatter by this name".
			return null;
		}
	}

}
