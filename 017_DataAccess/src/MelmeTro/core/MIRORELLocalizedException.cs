using System;

namespace MelmeTro.core
{
	/// <summary>
	/// A coded error whose message comes from a message table (LangDictionary) in the current
	/// language, formatted with its arguments; the part App.Messaging.Localizer plays in 015.
	/// The current language is the default one, so messages come back as given unless a table
	/// translates them for it.
	/// </summary>
	public class MIRORELLocalizedException : MIRORELException
	{
		public const string JAPANESE = "jp";

		private const string DefaultLanguage = "en";

		private static string currentLanguage = DefaultLanguage;

		public MIRORELLocalizedException(string code, string message)
			: base(code, message)
		{
		}

		/// <summary>
		/// The message is looked up only for a language other than the default; with arguments
		/// it is then a format string for them.
		/// </summary>
		public static string LocalizedMessage(LangDictionary dictionary, string message, object[] args)
		{
			string format = message;
			if (dictionary != null && currentLanguage != DefaultLanguage)
			{
				format = dictionary.GetLocalizedString(currentLanguage, format);
			}
			if (args != null && args.Length != 0 && !string.IsNullOrEmpty(format))
			{
				format = string.Format(format, args);
			}
			return format;
		}

		public static Exception GetException(LangDictionary dictionary, string code, string message, object[] args)
		{
			return new MIRORELLocalizedException(code, LocalizedMessage(dictionary, message, args));
		}
	}
}
