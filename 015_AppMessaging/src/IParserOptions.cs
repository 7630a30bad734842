using System;

namespace App.Messaging
{
	/// <summary>
	/// Base of the markup parser: named settings given as "Name=Value" text (Config), the text
	/// encoding used when reading streams, and the error events. An exception kept as pending
	/// (SetPendingError) is thrown at the next check (ThrowPendingError).
	/// </summary>
	internal abstract class IParserOptions
	{
		private object owner;
		private string encoding = "utf-8";
		private Exception pending;

		protected IParserOptions(object options)
		{
			owner = options;
		}

		/// <summary>Reads ("Name") or sets ("Name=Value") one setting; a read returns the value.</summary>
		public string Config(string setting)
		{
			return GetSettingValue(new ConfigParser(setting));
		}

		/// <summary>
		/// Handles the settings every parser knows: the encoding ("Encoding" or "Charset"). Other
		/// names fail.
		/// </summary>
		protected internal virtual string GetSettingValue(ConfigParser setting)
		{
			if (setting.IsNamed("Encoding") || setting.IsNamed("Charset"))
			{
				if (setting.IsRead())
					return encoding;
				SetEncoding(setting.GetRawValue());
				return "";
			}
			throw new MailException(MailException.InvalidArgument, "Unknown configuration setting.");
		}

		/// <summary>The encoding name used to decode streams.</summary>
		protected internal string GetEncoding()
		{
			return encoding;
		}

		protected internal void SetEncoding(string name)
		{
			if (!string.IsNullOrEmpty(name))
				encoding = name;
		}

		protected internal static int LengthOf(string text)
		{
			return text == null ? 0 : text.Length;
		}

		/// <summary>Reports an error without throwing it.</summary>
		protected internal void ReportError(MailException error)
		{
			OnError(error.ErrorCodeValue(), MailException.GetMessage(error));
		}

		/// <summary>Keeps an exception to be thrown at the next check; null clears it.</summary>
		protected internal void SetPendingError(Exception error)
		{
			pending = error;
		}

		/// <summary>Throws the pending exception, if any, and clears it.</summary>
		protected internal void ThrowPendingError()
		{
			if (pending != null)
			{
				Exception error = pending;
				pending = null;
				throw error;
			}
		}

		public virtual void OnError(int code, string message)
		{
		}
	}
}
