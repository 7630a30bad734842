using App.Messaging;

namespace MelmeTro.core
{
	/// <summary>
	/// Reads the options of a connection string one by one (App.Messaging.ConnectionStringParser):
	/// Name is the key as written, Key its lookup form. An option without '=' is returned (with a
	/// null value) only when key-only options are enabled.
	/// </summary>
	public class ConnectionStringParser : App.Messaging.ConnectionStringParser
	{
		private bool enableKeyOnly;

		public ConnectionStringParser(string text) : base(text)
		{
		}

		public void SetEnableKeyOnly(bool enable)
		{
			enableKeyOnly = enable;
		}

		/// <summary>
		/// The next option, or null at the end.
		/// </summary>
		public ConnectionOption Next()
		{
			ConnectionStringPair pair;
			while ((pair = ReadNextPair()) != null && pair.Value == null && !enableKeyOnly)
			{
			}
			if (pair == null)
			{
				return null;
			}
			ConnectionOption option = new ConnectionOption();
			option.Name = pair.RawKey;
			option.Key = pair.Key;
			option.Value = pair.Value;
			return option;
		}
	}
}
