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


		// Retrieves the formatter type registered under 'name'
		public static Type GetFormatterType(string name)
		{
			// The table is built on the first call rather than up front. Every later call skips
			// this block and only reads from the map.
			if (formatters == null)
			{
				// Every key has the form MELMETRO.FORMATTERS.<NAME> in upper case. A caller must
				// pass the name in exactly the form the map matches, or it gets null back.
				formatters = new KeyValueMap<string, Type>();
				// The entries are kept in alphabetical order of key. Keep each key unique: how A
				// treats a repeated key is decided by KeyValueMap, not here.
				formatters.A("MELMETRO.FORMATTERS.ABS", typeof(jLO));
				formatters.A("MELMETRO.FORMATTERS.ADD", typeof(jLs));
				formatters.A("MELMETRO.FORMATTERS.ADDSTYLE", typeof(jLK));
				formatters.A("MELMETRO.FORMATTERS.ALLOWNULL", typeof(jLy));
				formatters.A("MELMETRO.FORMATTERS.AND", typeof(jLt));
				formatters.A("MELMETRO.FORMATTERS.ARRAYAVERAGE", typeof(jLL));
				formatters.A("MELMETRO.FORMATTERS.ARRAYFIND", typeof(jLa));
				formatters.A("MELMETRO.FORMATTERS.ARRAYMAX", typeof(jLE));
				formatters.A("MELMETRO.FORMATTERS.ARRAYMEAN", typeof(jLr));
				formatters.A("MELMETRO.FORMATTERS.ARRAYMEDIAN", typeof(jLb));
				formatters.A("MELMETRO.FORMATTERS.ARRAYMIN", typeof(jLd));
				formatters.A("MELMETRO.FORMATTERS.ARRAYMODE", typeof(jLc));
				formatters.A("MELMETRO.FORMATTERS.ARRAYSUM", typeof(jLX));
				formatters.A("MELMETRO.FORMATTERS.AZURELINK", typeof(jLU));
				// Encode and decode pairs are registered as separate keys with separate types.
				// Adding one direction does not add the other.
				formatters.A("MELMETRO.FORMATTERS.BASE64DECODE", typeof(jLG));
				formatters.A("MELMETRO.FORMATTERS.BASE64ENCODE", typeof(jLz));
				formatters.A("MELMETRO.FORMATTERS.CAPITALIZE", typeof(jah));
				formatters.A("MELMETRO.FORMATTERS.CAPITALIZEALL", typeof(jam));
				formatters.A("MELMETRO.FORMATTERS.CAPTCHA", typeof(jaj));
				formatters.A("MELMETRO.FORMATTERS.CEILING", typeof(jaP));
				formatters.A("MELMETRO.FORMATTERS.CENTER", typeof(jaq));
				formatters.A("MELMETRO.FORMATTERS.CHECKSUM", typeof(jav));
				formatters.A("MELMETRO.FORMATTERS.COMPARE", typeof(jaN));
				formatters.A("MELMETRO.FORMATTERS.CONTAINS", typeof(jai));
				formatters.A("MELMETRO.FORMATTERS.COUNT", typeof(jaW));
				formatters.A("MELMETRO.FORMATTERS.CSVESCAPE", typeof(jaO));
				formatters.A("MELMETRO.FORMATTERS.CURRENCY", typeof(jas));
				formatters.A("MELMETRO.FORMATTERS.DATE", typeof(jaK));
				formatters.A("MELMETRO.FORMATTERS.DATEADD", typeof(jay));
				formatters.A("MELMETRO.FORMATTERS.DATEDIFF", typeof(jat));
				formatters.A("MELMETRO.FORMATTERS.DAY", typeof(jaL));
				formatters.A("MELMETRO.FORMATTERS.DAYOFWEEK", typeof(jaa));
				formatters.A("MELMETRO.FORMATTERS.DAYOFYEAR", typeof(jaE));
				formatters.A("MELMETRO.FORMATTERS.DECIMAL", typeof(decimal));
				formatters.A("MELMETRO.FORMATTERS.DEF", typeof(jab));
				formatters.A("MELMETRO.FORMATTERS.DIRECTORY", typeof(jad));
				formatters.A("MELMETRO.FORMATTERS.DIREXISTS", typeof(jac));
				formatters.A("MELMETRO.FORMATTERS.DIV", typeof(jaX));
				formatters.A("MELMETRO.FORMATTERS.DIVIDE", typeof(jaU));
				formatters.A("MELMETRO.FORMATTERS.EMPTY", typeof(jaG));
				formatters.A("MELMETRO.FORMATTERS.ENDSWITH", typeof(jaz));
				formatters.A("MELMETRO.FORMATTERS.EQUALS", typeof(jEh));
				formatters.A("MELMETRO.FORMATTERS.ESCAPECHARACTER", typeof(jEm));
				formatters.A("MELMETRO.FORMATTERS.EXPANDTABS", typeof(jEj));
				formatters.A("MELMETRO.FORMATTERS.EXPR", typeof(jEP));
				// Names such as FILECTIME and GETFILECTIME are distinct keys bound to distinct
				// types. Each name resolves only to its own entry.
				formatters.A("MELMETRO.FORMATTERS.FILECTIME", typeof(jEq));
				formatters.A("MELMETRO.FORMATTERS.FILEEXISTS", typeof(jEv));
				formatters.A("MELMETRO.FORMATTERS.FILEEXT", typeof(jEN));
				formatters.A("MELMETRO.FORMATTERS.FILEMTIME", typeof(jEi));
				formatters.A("MELMETRO.FORMATTERS.FILENAME", typeof(jEf));
				formatters.A("MELMETRO.FORMATTERS.FILESIZE", typeof(jEW));
				formatters.A("MELMETRO.FORMATTERS.FILETIMENOW", typeof(jEO));
				formatters.A("MELMETRO.FORMATTERS.FIND", typeof(jEs));
				formatters.A("MELMETRO.FORMATTERS.FLATTENXML", typeof(jEK));
				formatters.A("MELMETRO.FORMATTERS.FLOOR", typeof(jEy));
				formatters.A("MELMETRO.FORMATTERS.FROMFILETIME", typeof(jEt));
				formatters.A("MELMETRO.FORMATTERS.FULLPATH", typeof(jEL));
				formatters.A("MELMETRO.FORMATTERS.GETCWD", typeof(jEa));
				formatters.A("MELMETRO.FORMATTERS.GETDIRNAME", typeof(jEE));
				formatters.A("MELMETRO.FORMATTERS.GETFILECTIME", typeof(jEr));
				formatters.A("MELMETRO.FORMATTERS.GETFILEEXT", typeof(jEb));
				formatters.A("MELMETRO.FORMATTERS.GETFILEMTIME", typeof(jEd));
				formatters.A("MELMETRO.FORMATTERS.GETFILENAME", typeof(jEc));
				formatters.A("MELMETRO.FORMATTERS.GETFILESIZE", typeof(jEX));
				formatters.A("MELMETRO.FORMATTERS.GETFULLPATH", typeof(jEU));
				formatters.A("MELMETRO.FORMATTERS.GETLENGTH", typeof(jEG));
				formatters.A("MELMETRO.FORMATTERS.GETROOTPATH", typeof(jEz));
				formatters.A("MELMETRO.FORMATTERS.GOOGLEMETER", typeof(jrh));
				formatters.A("MELMETRO.FORMATTERS.GOOGLEQRCODE", typeof(jrm));
				formatters.A("MELMETRO.FORMATTERS.GREATERTHAN", typeof(jrj));
				formatters.A("MELMETRO.FORMATTERS.GUID", typeof(jrP));
				formatters.A("MELMETRO.FORMATTERS.HIGHLIGHT", typeof(jrq));
				formatters.A("MELMETRO.FORMATTERS.HIGHLIGHTWORD", typeof(jrv));
				formatters.A("MELMETRO.FORMATTERS.HTMLDECODE", typeof(jrN));
				formatters.A("MELMETRO.FORMATTERS.HTMLENCODE", typeof(jri));
				// The IF*, IS* and comparison names each stand for a separate registration. A
				// near-synonym, for example ISALPHA and ISALPHABETIC, is not an alias of the
				// other.
				formatters.A("MELMETRO.FORMATTERS.IFEQUAL", typeof(jrf));
				formatters.A("MELMETRO.FORMATTERS.IFMATCHES", typeof(jrW));
				formatters.A("MELMETRO.FORMATTERS.IFTRUE", typeof(jrO));
				formatters.A("MELMETRO.FORMATTERS.IMPLODE", typeof(jrs));
				formatters.A("MELMETRO.FORMATTERS.INSERT", typeof(jrK));
				formatters.A("MELMETRO.FORMATTERS.ISALPHA", typeof(jry));
				formatters.A("MELMETRO.FORMATTERS.ISALPHABETIC", typeof(jrt));
				formatters.A("MELMETRO.FORMATTERS.ISALPHANUM", typeof(jrL));
				formatters.A("MELMETRO.FORMATTERS.ISALPHANUMERIC", typeof(jra));
				formatters.A("MELMETRO.FORMATTERS.ISBETWEEN", typeof(jrE));
				formatters.A("MELMETRO.FORMATTERS.ISCHILD", typeof(jrr));
				formatters.A("MELMETRO.FORMATTERS.ISDIGIT", typeof(jrb));
				formatters.A("MELMETRO.FORMATTERS.ISEQUAL", typeof(jrd));
				formatters.A("MELMETRO.FORMATTERS.ISGREATER", typeof(jrc));
				formatters.A("MELMETRO.FORMATTERS.ISLEAP", typeof(jrX));
				formatters.A("MELMETRO.FORMATTERS.ISLESS", typeof(jrU));
				formatters.A("MELMETRO.FORMATTERS.ISLOWER", typeof(jrG));
				formatters.A("MELMETRO.FORMATTERS.ISNUMERIC", typeof(jrz));
				formatters.A("MELMETRO.FORMATTERS.ISSPACE", typeof(jbh));
				formatters.A("MELMETRO.FORMATTERS.ISUPPER", typeof(jbm));
				formatters.A("MELMETRO.FORMATTERS.JOIN", typeof(jbj));
				formatters.A("MELMETRO.FORMATTERS.JSESCAPE", typeof(jbP));
				formatters.A("MELMETRO.FORMATTERS.JSONESCAPE", typeof(jbq));
				formatters.A("MELMETRO.FORMATTERS.JUST", typeof(jbv));
				formatters.A("MELMETRO.FORMATTERS.LESSTHAN", typeof(jbN));
				// Types are bound by typeof, so renaming or removing an implementing class breaks
				// this table at compile time rather than at lookup.
				formatters.A("MELMETRO.FORMATTERS.LFIND", typeof(StringSearcher));
				formatters.A("MELMETRO.FORMATTERS.LJUST", typeof(jbf));
				formatters.A("MELMETRO.FORMATTERS.LSPLIT", typeof(jbW));
				formatters.A("MELMETRO.FORMATTERS.MATCH", typeof(jbO));
				formatters.A("MELMETRO.FORMATTERS.MATHADD", typeof(jbs));
				formatters.A("MELMETRO.FORMATTERS.MATHMOD", typeof(jbK));
				formatters.A("MELMETRO.FORMATTERS.MATHPOW", typeof(jby));
				formatters.A("MELMETRO.FORMATTERS.MATHROUND", typeof(jbt));
				formatters.A("MELMETRO.FORMATTERS.MATHSUB", typeof(jbL));
				formatters.A("MELMETRO.FORMATTERS.MD5HASH", typeof(jba));
				formatters.A("MELMETRO.FORMATTERS.MODULUS", typeof(jbE));
				formatters.A("MELMETRO.FORMATTERS.MONTH", typeof(jbr));
				formatters.A("MELMETRO.FORMATTERS.MULTIPLY", typeof(jbb));
				formatters.A("MELMETRO.FORMATTERS.NOTEQUALS", typeof(jbd));
				formatters.A("MELMETRO.FORMATTERS.NOW", typeof(jbc));
				formatters.A("MELMETRO.FORMATTERS.NOWHITESPACE", typeof(jbX));
				formatters.A("MELMETRO.FORMATTERS.OR", typeof(jbU));
				formatters.A("MELMETRO.FORMATTERS.PATHCOMBINE", typeof(jbG));
				formatters.A("MELMETRO.FORMATTERS.PERCENTAGE", typeof(jbz));
				formatters.A("MELMETRO.FORMATTERS.PLATFORM", typeof(jdh));
				formatters.A("MELMETRO.FORMATTERS.POW", typeof(jdm));
				formatters.A("MELMETRO.FORMATTERS.PRINT", typeof(jdj));
				formatters.A("MELMETRO.FORMATTERS.PSVESCAPE", typeof(jdP));
				formatters.A("MELMETRO.FORMATTERS.RAND", typeof(jdq));
				formatters.A("MELMETRO.FORMATTERS.RANDOM", typeof(jdv));
				formatters.A("MELMETRO.FORMATTERS.RANDOMTEXT", typeof(jdN));
				formatters.A("MELMETRO.FORMATTERS.READABLESIZE", typeof(jdi));
				formatters.A("MELMETRO.FORMATTERS.REGEX", typeof(jdf));
				formatters.A("MELMETRO.FORMATTERS.REGEXMATCH", typeof(jdW));
				formatters.A("MELMETRO.FORMATTERS.REGEXREPLACE", typeof(jdO));
				formatters.A("MELMETRO.FORMATTERS.REMOVE", typeof(jds));
				formatters.A("MELMETRO.FORMATTERS.REPLACE", typeof(jdK));
				formatters.A("MELMETRO.FORMATTERS.RFIND", typeof(jdy));
				formatters.A("MELMETRO.FORMATTERS.RJUST", typeof(jdt));
				formatters.A("MELMETRO.FORMATTERS.ROOTPATH", typeof(jdL));
				formatters.A("MELMETRO.FORMATTERS.ROUND", typeof(jda));
				formatters.A("MELMETRO.FORMATTERS.RSPLIT", typeof(jdE));
				formatters.A("MELMETRO.FORMATTERS.RSUBSTRING", typeof(jdr));
				formatters.A("MELMETRO.FORMATTERS.SHA1HASH", typeof(jdd));
				formatters.A("MELMETRO.FORMATTERS.SPLIT", typeof(jdU));
				formatters.A("MELMETRO.FORMATTERS.SQLESCAPE", typeof(jdG));
				formatters.A("MELMETRO.FORMATTERS.SQRT", typeof(jdz));
				formatters.A("MELMETRO.FORMATTERS.STARTSWITH", typeof(jch));
				formatters.A("MELMETRO.FORMATTERS.STRIPHTML", typeof(jcm));
				formatters.A("MELMETRO.FORMATTERS.SUBSTRING", typeof(jcj));
				formatters.A("MELMETRO.FORMATTERS.SUBTRACT", typeof(jcP));
				formatters.A("MELMETRO.FORMATTERS.TOALPHA", typeof(jcq));
				formatters.A("MELMETRO.FORMATTERS.TOALPHANUM", typeof(jcv));
				formatters.A("MELMETRO.FORMATTERS.TOANCHOR", typeof(jcN));
				formatters.A("MELMETRO.FORMATTERS.TOBOLD", typeof(jci));
				formatters.A("MELMETRO.FORMATTERS.TODATE", typeof(jcW));
				formatters.A("MELMETRO.FORMATTERS.TOFILENAME", typeof(jcO));
				formatters.A("MELMETRO.FORMATTERS.TOFILETIME", typeof(jcs));
				formatters.A("MELMETRO.FORMATTERS.TOITALIC", typeof(jcK));
				formatters.A("MELMETRO.FORMATTERS.TOLINK", typeof(jcy));
				formatters.A("MELMETRO.FORMATTERS.TOLOWER", typeof(jct));
				formatters.A("MELMETRO.FORMATTERS.TOMAILTO", typeof(jcL));
				formatters.A("MELMETRO.FORMATTERS.TOMONTH", typeof(jca));
				formatters.A("MELMETRO.FORMATTERS.TORADIX", typeof(jcE));
				formatters.A("MELMETRO.FORMATTERS.TOUPPER", typeof(jcr));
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
