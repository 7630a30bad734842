using System;
using MelmeTro.core;
using MelmeTro.core.j2cs;

namespace MySQL.Core
{
	/// <summary>
	/// The MySQL server's messages and errors, in the current language (see
	/// MIRORELLocalizedException); the Japanese table holds no entries here.
	/// </summary>
	public sealed class MySqlExceptions : LangDictionary
	{
		public static MySqlExceptions Instance = new MySqlExceptions();

		private JavaHashtable<string, string> messages = new JavaHashtable<string, string>();

		public string GetLocalizedString(string lang, string message)
		{
			string local = null;
			if (lang == MIRORELLocalizedException.JAPANESE)
			{
				local = messages.Get(message);
			}
			return Utilities.IsNullOrEmpty(local) ? message : local;
		}

		public static string LocalizedMessage(string message, params object[] args)
		{
			return MIRORELLocalizedException.LocalizedMessage(Instance, message, args);
		}

		public static Exception Exception(string code, string message, params object[] args)
		{
			return MIRORELLocalizedException.GetException(Instance, code, message, args);
		}
	}
}
