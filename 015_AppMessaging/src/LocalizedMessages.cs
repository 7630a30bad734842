/*
 * Supplies translated text for one message when the requested language is Localizer's alternate
 * language and returns any other text unchanged. The static Format and CreateError methods pass
 * the shared Instance to Localizer as its key composer.
 */
using System;

namespace App.Messaging
	{
	internal class LocalizedMessages : IKeyComposer
		{
		private KeyValueMap<string, string> translations;

		protected internal LocalizedMessages()
			{
			translations = new KeyValueMap<string, string>();
			translations.Put("The url must begin with http:// or https://", "URLは http:// または https:// から始まる必要があります。");
			}

		/// <summary>
		/// language must be non-null because Equals is called on it; a missing translation returns
		/// the original text.
		/// </summary>
		public string Compose(string language, string text)
			{
			string result = text;
			if (language.Equals(Localizer.AlternateLanguage))
				{
				string translated = translations.Get(text);
				if (!StringUtil.IsNullOrEmpty(translated))
					{
					result = translated;
					}
				}
			return result;
			}

		public static string Format(string key, params object[] args)
			{
			return Localizer.Translate(Instance, key, args);
			}

		public static MirorelException CreateError(string key, string text, params object[] args)
			{
			return Localizer.CreateException(Instance, key, text, args);
			}

		public static LocalizedMessages Instance = new LocalizedMessages();
		}
	}
