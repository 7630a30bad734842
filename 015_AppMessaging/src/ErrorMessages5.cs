/*
 * Holds the error message texts and the static helpers that build localized messages and
 * exceptions through Localizer. The shared Instance acts as the key composer, which may swap a
 * message for its translation.
 */
using EvdeFen.Sql;
 using System;
 using App.Messaging;
 
 namespace App.Messaging
 {
 	internal class ErrorMessages5 : IKeyComposer
 	{
 		public const string RequiredMessage = "'{0}' is required.";
 		public const string ColumnsRequiredMessage = "'{0}' columns are required for this statement, or the comparison operator specified is not supported.";
 		public const string FileNotFoundMessage = "The specified file was not found.";
 		public const string FileReadErrorMessage = "Could not read the specified file.";
 		public const string ResourceNotFoundMessage = "The resource you tried to access was not found.";
 
 		private KeyValueMap<string, string> translations;
 
 		protected internal ErrorMessages5()
 		{
 			this.translations = new KeyValueMap<string, string>();
 		}

		 public static string FormatMessage(string message, object[] args)
		 {
			 return Localizer.Translate(Instance, message, args);
		 }

		 public static MirorelException Create(string key, string message)
 		{
			 // Passes an empty argument array, so the message is used without placeholder
			 // arguments.
			 return ErrorMessages5.CreateError(key, message, new object[0]);
		 }

		 public static MirorelException CreateError(string key, string message, params object[] args)
		 {
			 return Localizer.CreateException(Instance, key, message, args);
		 }

		 public string Compose(string language, string message)
 		{
 			string result = message;
 			// A translation replaces the message only for Localizer.AlternateLanguage and only
 			// when the map holds a non-empty entry for it; otherwise the text is returned
 			// unchanged.
 			if (language.Equals(Localizer.AlternateLanguage))
 			{
 				string translated = this.translations.Get(message);
 				if (!StringUtil.IsNullOrEmpty(translated))
 				{
 					result = translated;
 				}
 			}
 			return result;
 		}

 		public static ErrorMessages5 Instance = new ErrorMessages5();
 	}
 }
