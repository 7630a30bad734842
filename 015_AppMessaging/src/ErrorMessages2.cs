/*
 * Supplies error message texts and their Japanese translations to Localizer. Each English message
 * constant is both the default text and its lookup key in the translations map. The constructor
 * fills that map once. Compose returns a translation only for Localizer.AlternateLanguage and only
 * when the stored value is non-empty, and otherwise returns the key itself. Format and
 * CreateException pass the shared Default instance to Localizer together with the message and its
 * arguments.
 */
using System;


namespace App.Messaging
{
	/// <summary>
	/// Implements IKeyComposer so Localizer can ask it for a message text by language and key.
	/// </summary>
	internal class ErrorMessages2 : IKeyComposer
	{
		/// <summary>
		/// Callers use the static Default instance; the constructor only builds the map.
		/// </summary>
		protected internal ErrorMessages2() : base()
		{
			this.translations = new KeyValueMap<string, string>();
			// An empty value means there is no translation yet, and Compose then falls back to the
			// English key.
			this.translations.Put(ErrorMessages2.OneParameterRequiredMessage, "");
			// The translated text keeps the same {0} placeholder as its key.
			this.translations.Put(ErrorMessages2.IntegerRequiredMessage, "整数を設定する必要があります。[{0}]が提供されています。");
			this.translations.Put(ErrorMessages2.InvalidDateTimeValueMessage, "");
			this.translations.Put(ErrorMessages2.InvalidDatePartMessage, "datepartの文字列が無効です。[{0}]。");
			this.translations.Put(ErrorMessages2.AtLeastOneParameterMessage, "");
			this.translations.Put(ErrorMessages2.ThreeParametersRequiredMessage, "3つのパラメータを設定する必要があります。");
			// InvalidDateTimeValueMessage is put a second time here with an empty value. Whether
			// this replaces the earlier entry depends on KeyValueMap.Put, so a translation given
			// at only one of the two puts may not survive.
			this.translations.Put(ErrorMessages2.InvalidDateTimeValueMessage, "");
			this.translations.Put(ErrorMessages2.YearNotSupportedMessage, "");
			this.translations.Put(ErrorMessages2.QuarterNotSupportedMessage, "");
			this.translations.Put(ErrorMessages2.MonthNotSupportedMessage, "");
			this.translations.Put(ErrorMessages2.DayOfYearNotSupportedMessage, "");
			this.translations.Put(ErrorMessages2.WeekNotSupportedMessage, "");
			this.translations.Put(ErrorMessages2.WeekdayNotSupportedMessage, "");
			this.translations.Put(ErrorMessages2.MicrosecondNotSupportedMessage, "");
			this.translations.Put(ErrorMessages2.NanosecondNotSupportedMessage, "");
			this.translations.Put(ErrorMessages2.InvalidYearMessage, "");
			this.translations.Put(ErrorMessages2.InvalidMonthMessage, "");
			this.translations.Put(ErrorMessages2.InvalidDayMessage, "");
			this.translations.Put(ErrorMessages2.TzOffsetNotSupportedMessage, "");
			this.translations.Put(ErrorMessages2.DatePartNullMessage, "");
			this.translations.Put(ErrorMessages2.TwoParametersRequiredMessage, "");
			this.translations.Put(ErrorMessages2.InvalidDateTimeStringMessage, "値は有効な日時文字列ではありません！");
			this.translations.Put(ErrorMessages2.InvalidDatePartStringMessage, "datepartの文字列が無効です！");
			this.translations.Put(ErrorMessages2.AtLeastTwoParametersMessage, "");
			this.translations.Put(ErrorMessages2.AtMostThreeParametersMessage, "");
			this.translations.Put(ErrorMessages2.InvalidDateFirstMessage, "");
			this.translations.Put(ErrorMessages2.InvalidPrecisionMessage, "有効桁数の値が無効です。");
			this.translations.Put(ErrorMessages2.InvalidFractionMessage, "小数部分の値が無効です。");
			this.translations.Put(ErrorMessages2.InvalidSecondsMessage, "");
			this.translations.Put(ErrorMessages2.InvalidMinutesMessage, "");
			this.translations.Put(ErrorMessages2.InvalidHourMessage, "");
			this.translations.Put(ErrorMessages2.EightParametersRequiredMessage, "");
			this.translations.Put(ErrorMessages2.InvalidMillisecondsMessage, "");
			this.translations.Put(ErrorMessages2.SevenParametersRequiredMessage, "");
			this.translations.Put(ErrorMessages2.InvalidMonthToAddMessage, "");
			// This key is a literal rather than a constant, so Compose matches it only when a
			// caller passes exactly this text; it is not the InvalidStartDateMessage key.
			this.translations.Put("tart_date is not a valid date.", "tart_dateは有効な日付ではありません。");
			this.translations.Put(ErrorMessages2.InvalidStartDateMessage, "");
			this.translations.Put(ErrorMessages2.ExactlyTwoParametersMessage, "最大で2つのパラメータを設定することができます。");
			this.translations.Put(ErrorMessages2.PositiveCountRequiredMessage, "");
			this.translations.Put(ErrorMessages2.CastToFloatFailedMessage, "");
			this.translations.Put(ErrorMessages2.CastToIntegerFailedMessage, "");
			this.translations.Put(ErrorMessages2.CastToNumberFailedMessage, "");
			this.translations.Put(ErrorMessages2.PositiveNumberRequiredMessage, "");
			this.translations.Put(ErrorMessages2.PositiveRepeatCountMessage, "");
			this.translations.Put(ErrorMessages2.PositiveCharacterCountMessage, "");
			this.translations.Put(ErrorMessages2.FiveParametersRequiredMessage, "");
			this.translations.Put(ErrorMessages2.PositiveDecimalParameterMessage, "");
			this.translations.Put(ErrorMessages2.PositiveLengthMessage, "");
			this.translations.Put(ErrorMessages2.NumberToConvertMessage, "");
			this.translations.Put(ErrorMessages2.IntegerStartPositionMessage, "");
			this.translations.Put(ErrorMessages2.IntegerLengthMessage, "");
			// PositiveLengthMessage, AtLeastTwoParametersMessage and TwoParametersRequiredMessage
			// are each put twice in this map, as InvalidDateTimeValueMessage is.
			this.translations.Put(ErrorMessages2.PositiveLengthMessage, "");
			this.translations.Put(ErrorMessages2.NoParametersAcceptedMessage, "");
			this.translations.Put(ErrorMessages2.AtLeastTwoParametersMessage, "");
			this.translations.Put(ErrorMessages2.TwoParametersRequiredMessage, "");
		}
		/// <summary>
		/// Returns the key unchanged for any other language, for a key missing from the map and for
		/// an empty translation; a null language throws from the Equals call.
		/// </summary>
		public string Compose(string language, string key)
		{
			string result = key;
			if (language.Equals(Localizer.AlternateLanguage))
			{
				string translated = this.translations.Get(key);
				if (!StringUtil.IsNullOrEmpty(translated))
				{
					result = translated;
				}
			}
			return result;
		}
		/// <summary>
		/// Goes through Localizer with this class's Default composer; a translation is found only
		/// when the message equals one of the keys in the map.
		/// </summary>
		public static string Format(string message, params object[] args)
		{
			return Localizer.Translate(ErrorMessages2.Default, message, args);
		}
		/// <summary>
		/// Returns the exception for the caller to throw, as the NumericHelpers throw helpers do.
		/// </summary>
		public static MirorelException CreateException(string source, string message, params object[] args)
		{
			return Localizer.CreateException(ErrorMessages2.Default, source, message, args);
		}
		/// <summary>
		/// Each constant's text is also its translation key, so editing a text changes the key.
		/// Callers that pass the same text as a literal, such as NumericHelpers, must be changed
		/// with it.
		/// </summary>
		public const string IntegerRequiredMessage = "You must provide an integer. Provided [{0}].";
		public const string OneParameterRequiredMessage = "You must set one parameter.";
		public const string TwoParametersRequiredMessage = "Two parameters are required.";
		public const string ThreeParametersRequiredMessage = "You must set three parameters.";
		public const string FiveParametersRequiredMessage = "You must set five parameters.";
		public const string SevenParametersRequiredMessage = "You must set seven parameters.";
		public const string EightParametersRequiredMessage = "Eight parameters are required.";
		public const string PositiveNumberRequiredMessage = "This argument requires a positive number. Provided: [{0}].";
		public const string AtLeastOneParameterMessage = "At least one parameter is required.";
		public const string AtLeastTwoParametersMessage = "You must set at least two parameters.";
		public const string AtMostThreeParametersMessage = "You can set at most three parameters.";
		public const string ExactlyTwoParametersMessage = "You must set two parameters.";
		public const string InvalidDateTimeValueMessage = "The value is not a valid datetime. Provided [{0}].";
		public const string InvalidDatePartMessage = "Invalid date part string [{0}].";
		public const string InvalidYearMessage = "Year is not a valid value.";
		public const string InvalidMonthMessage = "Month is not a valid value.";
		public const string InvalidDayMessage = "Day is not a valid value.";
		public const string InvalidDateTimeStringMessage = "Invalid date-time string.";
		public const string InvalidDatePartStringMessage = "Invalid date-part string.";
		public const string InvalidPrecisionMessage = "Precision parameter is not valid.";
		public const string InvalidFractionMessage = "Fraction is not valid.";
		public const string InvalidSecondsMessage = "Seconds is not a valid value.";
		public const string InvalidMinutesMessage = "Minutes is not a valid value.";
		public const string InvalidHourMessage = "Hour is not a valid value.";
		public const string InvalidMillisecondsMessage = "Milliseconds are not a valid value.";
		public const string InvalidStartDateMessage = "The value for start_date is not a valid date.";
		public const string YearNotSupportedMessage = "Year is not yet supported.";
		public const string QuarterNotSupportedMessage = "Quarter is not yet supported.";
		public const string MonthNotSupportedMessage = "Month is not yet supported.";
		public const string DayOfYearNotSupportedMessage = "Dayofyear is not yet supported.";
		public const string WeekNotSupportedMessage = "Week is not yet supported.";
		public const string WeekdayNotSupportedMessage = "Weekday is not yet supported.";
		public const string MicrosecondNotSupportedMessage = "Microsecond is not yet supported.";
		public const string NanosecondNotSupportedMessage = "Nanosecond is not yet supported.";
		public const string TzOffsetNotSupportedMessage = "TZoffset is not yet supported.";
		public const string DatePartNullMessage = "The date part cannot be null.";
		/// <summary>
		/// The 1 to 7 range is stated only in the text; nothing here checks it.
		/// </summary>
		public const string InvalidDateFirstMessage = "The datefirst parameter must be an integer from 1 to 7.";
		public const string InvalidMonthToAddMessage = "The value for month_to_add must be an integer.";
		public const string PositiveCountRequiredMessage = "The count value requires a positive number.";
		public const string CastToFloatFailedMessage = "Unable to cast [{0}] to a float.";
		public const string CastToIntegerFailedMessage = "Unable to cast [{0}] to an integer.";
		public const string CastToNumberFailedMessage = "Unable to cast [{0}] to number.";
		public const string NoParametersAcceptedMessage = "No parameters are accepted.";
		public const string PositiveRepeatCountMessage = "You must provide a positive number for the repeat count.";
		public const string PositiveCharacterCountMessage = "You must provide a positive number for the characters to count.";
		public const string PositiveDecimalParameterMessage = "You must provide a positive number for the decimal parameter.";
		public const string PositiveLengthMessage = "You must specify a positive number for the length.";
		public const string NumberToConvertMessage = "You must provide a number to convert.";
		public const string IntegerStartPositionMessage = "You must specify an integer for the start position.";
		public const string IntegerLengthMessage = "You must specify an integer for the length.";
		/// <summary>
		/// Keyed by the English message text; filled in the constructor and only read afterwards.
		/// </summary>
		private KeyValueMap<string, string> translations;
		/// <summary>
		/// Created at type initialization; this is the composer that Format and CreateException
		/// hand to Localizer.
		/// </summary>
		public static ErrorMessages2 Default = new ErrorMessages2();
	}
}
