using System;

namespace App.Messaging
{
	/// <summary>
	/// This class controls the messaging system within the JSON class library
	/// </summary>
	internal class ResponseErrorMessages : IKeyComposer
	{
		/// <summary>
		/// The {0} placeholders are filled in by Localizer when FormatMessage or CreateException is
		/// called.
		/// </summary>
		public const string InvalidJsonMarkupMessage = "Invalid JSON markup. Expected json, but instead found [{0}].";
		public const string InvalidXmlMarkupMessage = "Invalid XML markup. Expected xml, but instead found [{0}].";
		public const string ExpectedJsonParseMessage = "{0} Expected json, but could not parse the response.";
		public const string ExpectedXmlParseMessage = "{0} Expected xml, but could not parse the response.";

		/// <summary>
		/// One shared instance; the translation map is never filled in the code shown, so messages
		/// come back as given.
		/// </summary>
		static public ResponseErrorMessages Instance = new ResponseErrorMessages();
		private KeyValueMap<string, string> translations;

		protected internal ResponseErrorMessages() : base()
		{
			translations = new KeyValueMap<string, string>();
		}

		public string Compose(string language, string message)
		{
			string result = message;
			// Only the alternate language is translated; a missing or empty translation falls back
			// to the message as given.
			if (language.Equals(Localizer.AlternateLanguage))
			{
				string translated = translations.Get(message);
				if (!StringUtil.IsNullOrEmpty(translated))
				{
					result = translated;
				}
			}
			return result;
		}

		/// <summary>
		/// Grabs the String resource and formats the message
		/// </summary>
		public static string FormatMessage(string message, params object[] args)
		{
			return Localizer.Translate(Instance, message, args);
		}

		/// <summary>
		/// Grabs the String resource and formats the exception.  This method will construct the exception
		///  and return it for the caller to throw.
		/// </summary>
		public static MirorelException CreateException(string code, string message, params object[] args)
		{
			return Localizer.CreateException(Instance, code, message, args);
		}
	}

}
