using MelmeTro.core.j2cs;

namespace MelmeTro.core
{
	/// <summary>
	/// The engine's log messages, in the current language (see MIRORELLocalizedException); the
	/// Japanese table holds no entries here.
	/// </summary>
	public sealed class CoreLogMessages : LangDictionary
	{
		/// <summary>
		/// The code of an error that carries another error's message unchanged.
		/// </summary>
		public const string OriginalMessage = "OriginalMessage";

		public static CoreLogMessages Instance = new CoreLogMessages();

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
	}
}
