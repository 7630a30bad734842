/*
 * Holds the English error texts used by the SQL function classes, plus a table that gives each of
 * them an alternate-language wording. Each string constant plays two roles: callers pass it as a
 * message template, and the constructor registers the same text as a key of the messages table, so
 * a template and its table key are one value. Compose picks the table entry only when asked for
 * Localizer.AlternateLanguage. Format and CreateException are static and pass the shared Default
 * instance to Localizer. Templates with {0} or {1} expect positional arguments from those calls.
 */
using System;
using EvdeFen;

namespace App.Messaging
{
	/// <summary>Error message container class.</summary>
	internal class ErrorMessages : IKeyComposer
	{
		/// <summary>
		/// Shared instance handed to Localizer by Format and CreateException. Its table is filled
		/// once, when this field is initialized.
		/// </summary>
		public static ErrorMessages Default = new ErrorMessages();
		/// <summary>
		/// Each constant below is both a message template and, unchanged, a key in the messages
		/// table. The constructor's Put calls mostly use the constants, so editing a constant's
		/// text moves its key with it.
		/// </summary>
		public const string NullParametersMessage = "The parameters can't be null.";

		/// <summary>
		/// Takes two positional arguments, placed as the two bounds in the sentence.
		/// </summary>
		public const string ParameterRangeMessage = "You must set {0} to {1} parameters.";

		/// <summary>
		/// Takes two positional arguments, in the sentence's order of source and target.
		/// </summary>
		public const string CannotConvertMessage = "It doesn't support to convert the '{0}' to '{1}'.";

		public const string InvalidParameterValue = "The parameter is not a valid value.";

		public const string OneParameterRequired = "You must set one parameter.";

		public const string TwoParametersRequired = "Two parameters are required.";

		public const string ThreeParametersRequired = "You must set three parameters.";

		public const string FourParametersRequired = "You must set four parameters.";

		public const string FiveParametersRequired = "You must set five parameters.";

		public const string SevenParametersRequired = "You must set seven parameters.";

		public const string EightParametersRequired = "Eight parameters are required.";

		/// <summary>
		/// The at-least and at-most texts are separate keys from the fixed-count texts above, so
		/// each wording is translated and changed on its own.
		/// </summary>
		public const string AtLeastOneParameterRequired = "At least one parameter is required.";

		public const string AtLeastTwoParametersRequired = "You must set at least two parameters.";

		public const string AtMostThreeParameters = "You can set at most three parameters.";

		public const string NumberToConvertRequired = "You must provide a number to convert.";

		public const string PositiveLengthRequired = "You must specify a positive number for the length.";

		public const string PositiveDecimalRequired = "You must provide a positive number for the decimal parameter.";

		public const string TwoParametersOnly = "You must set two parameters.";

		public const string IntegerStartRequired = "You must specify an integer for the start position.";

		public const string IntegerLengthRequired = "You must specify an integer for the length.";

		public const string PositiveRepeatCountRequired = "You must provide a positive number for the repeat count.";

		public const string PositiveCountRequired = "The count value requires a positive number.";

		public const string PositiveCharCountRequired = "You must provide a positive number for the characters to count.";

		public const string NoParametersAccepted = "No parameters are accepted.";

		/// <summary>
		/// The date and time validation texts from here down are registered with alternate-language
		/// values. The range texts further down map to themselves.
		/// </summary>
		public const string YearInvalid = "Year is not a valid value.";

		public const string MonthInvalid = "Month is not a valid value.";

		public const string DayInvalid = "Day is not a valid value.";

		public const string DatePartNull = "The date part cannot be null.";

		public const string InvalidDateTimeString = "Invalid date-time string.";

		public const string TzOffsetUnsupported = "TZoffset is not yet supported.";

		public const string InvalidDatePartString = "Invalid date-part string.";

		public const string DateFirstOutOfRange = "The datefirst parameter must be an integer from 1 to 7.";

		public const string HourInvalid = "Hour is not a valid value.";

		public const string MinutesInvalid = "Minutes is not a valid value.";

		public const string SecondsInvalid = "Seconds is not a valid value.";

		public const string FractionInvalid = "Fraction is not valid.";

		public const string PrecisionInvalid = "Precision parameter is not valid.";

		public const string MillisecondsInvalid = "Milliseconds are not a valid value.";

		public const string StartDateInvalid = "The value for start_date is not a valid date.";

		public const string MonthToAddNotInteger = "The value for month_to_add must be an integer.";

		public const string HourRangeInvalid = "Value of hour does not fall into the valid range.";

		public const string MinuteRangeInvalid = "Value of minute does not fall into the valid range.";

		public const string SecondRangeInvalid = "Value of seconds does not fall into the valid range.";

		public const string PrecisionRangeInvalid = "Value of precision does not fall into the valid range.";

		/// <summary>
		/// The only date-time template with a placeholder, and its translation keeps the same
		/// [{0}].
		/// </summary>
		public const string InvalidDateTimeProvided = "The value is not a valid datetime. Provided [{0}].";

		public const string YearUnsupported = "Year is not yet supported.";

		public const string QuarterUnsupported = "Quarter is not yet supported.";

		public const string MonthUnsupported = "Month is not yet supported.";

		public const string DayOfYearUnsupported = "Dayofyear is not yet supported.";

		public const string WeekUnsupported = "Week is not yet supported.";

		public const string WeekdayUnsupported = "Weekday is not yet supported.";

		public const string MicrosecondUnsupported = "Microsecond is not yet supported.";

		public const string NanosecondUnsupported = "Nanosecond is not yet supported.";

		public const string InvalidDatePartStringFormat = "Invalid date part string [{0}],";

		public const string WrongIntervalSpecified = "Wrong interval specified.";

		public const string InvalidExpressionSyntax = "Invalid expression syntax {0}.";

		public const string NotNumeric = "The value {0} is not a numeric.";

		public const string InvalidPath = "Invalid path :{0}, {1}.";

		public const string XPathError = "{0}  For xpath = {1}.";

		public const string StringToDateFailed = "Convert String to Date fail.";

		public const string InvalidNegateTypes = "Invalid dataTypes for Function NEGATE.";

		public const string DateFormatUnsupported = "The format '{0}' in DATE_FORMAT function is not yet supported.";

		public const string ParameterNotNumeric = "The parameter is not a numeric.";

		public const string InvalidUri = "The URI is invalid '{0}'.";

		public const string CannotCastToLong = "The value '{0}' can't be cast to LONG.";

		public const string CannotCastToInteger = "The value '{0}' can't be cast to INTEGER.";

		public const string CannotCastToShort = "The value '{0}' can't be cast to SHORT";

		public const string WrongAggregateParameters = "Wrong list of parameters in the aggregate function {0}";

		/// <summary>
		/// The date in this text is fixed wording; only {0} takes an argument.
		/// </summary>
		public const string DateBeforeGregorianCutover = "The parameter '{0}' shouldn't be earlier than 1582-10-15, since for date ealier than 1582-10-15, the TODAYS function is not reliable.";

		/// <summary>
		/// Alternate-language table keyed by the English text. It is filled only by the constructor
		/// and read only by Compose.
		/// </summary>
		private KeyValueMap<string, string> messages = new KeyValueMap<string, string>();

		/// <summary>
		/// Protected, so outside code reaches the table through Default. An entry whose value
		/// equals its key makes Compose return the English text even for the alternate language.
		/// </summary>
		protected ErrorMessages()
		{
			// Self-mapped entries keep the English wording for the alternate language. They still
			// count as found, because their value is non-empty.
			messages.Put(InvalidParameterValue, InvalidParameterValue);
			messages.Put(StringToDateFailed, StringToDateFailed);
			messages.Put(XPathError, XPathError);
			messages.Put(InvalidPath, InvalidPath);
			messages.Put(InvalidExpressionSyntax, InvalidExpressionSyntax);
			messages.Put(NotNumeric, NotNumeric);
			messages.Put(NullParametersMessage, NullParametersMessage);
			// This key maps to a second English wording that joins the bounds with a hyphen
			// instead of "to". Both texts keep {0} and {1}.
			messages.Put(ParameterRangeMessage, "You must set {0} - {1} parameters.");
			messages.Put(CannotConvertMessage, CannotConvertMessage);
			
			// From here the values are alternate-language texts. The key stays the English
			// constant, so callers never reference these strings directly.
			messages.Put(OneParameterRequired, "1つのパラメータを設定する必要があります。");
			messages.Put(TwoParametersRequired, "2つのパラメータを設定する必要があります。");
			messages.Put(ThreeParametersRequired, "3つのパラメータを設定する必要があります。");
			messages.Put(FourParametersRequired, "4つのパラメータを設定する必要があります。");
			messages.Put(FiveParametersRequired, "5つのパラメータを設定する必要があります。");
			messages.Put(SevenParametersRequired, "7つのパラメータを設定する必要があります。");
			messages.Put(EightParametersRequired, "8つのパラメータを設定する必要があります。");
			messages.Put(AtLeastOneParameterRequired, "少なくとも1つのパラメータを設定する必要があります。");
			// Keyed by a literal that equals AtLeastTwoParametersRequired. The lookup matches only
			// while the two texts stay identical.
			messages.Put("You must set at least two parameters.", "少なくとも2つのパラメータを設定する必要があります。");
			messages.Put(TwoParametersOnly, "最大で2つのパラメータを設定することができます。");
			messages.Put(AtMostThreeParameters, "最大で3つのパラメータを設定することができます。");
			messages.Put(NumberToConvertRequired, "変換する数値を設定する必要があります。");
			messages.Put(PositiveLengthRequired, "長さの値に正数を設定する必要があります。");
			messages.Put(PositiveDecimalRequired, "小数のパラメータの値に正数を設定する必要があります。");
			messages.Put(IntegerStartRequired, "開始位置の値に整数を指定する必要があります。");
			messages.Put(IntegerLengthRequired, "長さの値に整数を指定する必要があります。");
			messages.Put(PositiveRepeatCountRequired, "繰り返して集計するために正数を設定する必要があります。");
			messages.Put(PositiveCountRequired, "集計する値に正数を設定する必要があります。");
			messages.Put(PositiveCharCountRequired, "集計する文字の値に正数を設定する必要があります。");

			messages.Put(YearInvalid, "年の値が無効です。");
			messages.Put(MonthInvalid, "月の値が無効です。");
			messages.Put(DayInvalid, "日付の値が無効です。");
			messages.Put(DatePartNull, "datepartの値をnullにすることはできません。");
			messages.Put(InvalidDateTimeString, "値は有効な日時文字列ではありません！");
			messages.Put(TzOffsetUnsupported, "TZoffsetはまだサポートされていません。");
			messages.Put(PositiveLengthRequired, "長さの値に正数を指定する必要があります。");
			messages.Put(NoParametersAccepted, "引数はありません。");
			messages.Put(InvalidDatePartString, "datepartの文字列が無効です！");
			messages.Put(DateFirstOutOfRange, "datefirstパラメータの値は、1～7間の整数値である必要があります。");
			messages.Put(HourInvalid, "時間の値が無効です。");
			messages.Put(SecondsInvalid, "秒の値が無効です。");
			messages.Put(MinutesInvalid, "分の値が無効です。");
			messages.Put(FractionInvalid, "小数部分の値が無効です。");
			messages.Put(PrecisionInvalid, "有効桁数の値が無効です。");
			messages.Put(HourInvalid, "時間の値が無効です。");
			messages.Put(MillisecondsInvalid, "ミリ秒の値が無効です！");
			messages.Put(StartDateInvalid, "start_dateは有効な日付ではありません。");
			messages.Put(MonthToAddNotInteger, "month_to_addは整数値である必要があります。");
			// The range texts are self-mapped, so they stay in English.
			messages.Put(HourRangeInvalid, HourRangeInvalid);
			messages.Put(MinuteRangeInvalid, MinuteRangeInvalid);
			messages.Put(SecondRangeInvalid, SecondRangeInvalid);
			messages.Put(PrecisionRangeInvalid, PrecisionRangeInvalid);

			// Templates that carry a placeholder keep it in their translation.
			messages.Put(InvalidDateTimeProvided, "値は有効な日時文字列ではありません。[{0}]が提供されています。");
			messages.Put(YearUnsupported, "年はまだサポートされていません。");
			messages.Put(QuarterUnsupported, "四半期はまだサポートされていません。");
			messages.Put(MonthUnsupported, "月はまだサポートされていません。");
			messages.Put(DayOfYearUnsupported, "年間積算日はまだサポートされていません。");
			messages.Put(WeekUnsupported, "週はまだサポートされていません。");
			messages.Put(WeekdayUnsupported, "曜日はまだサポートされていません。");
			messages.Put(MicrosecondUnsupported, "マイクロ秒はまだサポートされていません。");
			messages.Put(NanosecondUnsupported, "ナノ秒はまだサポートされていません。");
			messages.Put(InvalidDatePartStringFormat, "datepartの文字列が無効です。[{0}]。");

			// A self-mapped block, including templates with {0} placeholders.
			messages.Put(WrongIntervalSpecified, WrongIntervalSpecified);
			messages.Put(InvalidNegateTypes, InvalidNegateTypes);
			messages.Put(DateFormatUnsupported, DateFormatUnsupported);
			messages.Put(ParameterNotNumeric, ParameterNotNumeric);
			messages.Put(InvalidUri, InvalidUri);
			messages.Put(CannotCastToLong, CannotCastToLong);
			messages.Put(CannotCastToInteger, CannotCastToInteger);
			messages.Put(CannotCastToShort, CannotCastToShort);
			messages.Put(WrongAggregateParameters, WrongAggregateParameters);
			messages.Put(DateBeforeGregorianCutover, DateBeforeGregorianCutover);
		}

		/// <summary>Gets the localized message.
		/// </summary>
		/// <param name="languageCode">The language code.</param>
		/// <param name="message">The message.</param>
		/// <returns>Localized message</returns>
		public string Compose(string languageCode, string message)
		{
			// Starts from the given text, so any other language code, or a text with no usable
			// entry, returns the input as is. Example: Compose with another language code and
			// NotNumeric returns "The value {0} is not a numeric." unchanged.
			string result = message;
			// languageCode must not be null, because Equals is called on it; the comparison is
			// exact and case-sensitive.
			if (languageCode.Equals(Localizer.AlternateLanguage))
			{
				// The lookup uses the full message text. A message whose {0} has already been
				// filled in no longer equals its template key and comes back untranslated.
				string temp = messages.Get(message);
				// A table result that the IsNullOrEmpty check rejects leaves the original message in place.
				if (!StringUtil.IsNullOrEmpty(temp))
				{
					result = temp;
				}
			}
			return result;
		}

		/// <summary>
		/// Passes Default to Localizer along with the template and pArams, unchanged.
		/// </summary>
		public static string Format(string message, params object[] pArams)
		{
			return Localizer.Translate(Default, message, pArams);
		}

		/// <summary>
		/// Builds the exception through Localizer with Default and the function name. Shown callers
		/// use both forms: a text already run through Format with no arguments, and a template such
		/// as InvalidUri with its value.
		/// </summary>
		public static MirorelException CreateException(string functionName, string message, params object[] pArams)
		{
			return Localizer.CreateException(Default, functionName, message, pArams);
		}
	}
}
