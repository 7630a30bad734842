/*
 * Creates ApiException values through ErrorProvider.Q using one shared instance. Localize replaces
 * a message with a stored text only for the ErrorProvider.Y category and only when a non-blank
 * entry exists. The map starts empty, so messages otherwise pass through unchanged.
 */
using System;

namespace App.ConnectionSettings
{
	class ErrorMessages : ErrorBase
	{
		private KeyValueMap<string, string> messages = null;

		public static ErrorMessages Instance = new ErrorMessages();

		protected internal ErrorMessages() : base()
		{
			this.messages = new KeyValueMap<string, string>();
		}

		public static ApiException CreateError(string category, string message)
		{
			return ErrorMessages.BuildError(category, message, new object[0]);
		}

		public static ApiException BuildError(string category, string message, params object[] args)
		{
			return ErrorProvider.Q(ErrorMessages.Instance, category, message, args);
		}

		public string Localize(string category, string message)
		{
			string result = message;
			if (category.Equals(ErrorProvider.Y))
			{
				string localized = messages.j(message);
				if (!StringHelper.bw(localized))
				{
					result = localized;
				}
			}
			return result;
		}
	}
}
