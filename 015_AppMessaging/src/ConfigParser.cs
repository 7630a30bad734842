namespace App.Messaging
{
	/// <summary>
	/// One configuration request of a component ("Name" reads the setting, "Name=Value" sets it),
	/// as the components' setting handlers read it.
	/// </summary>
	internal sealed class ConfigParser
	{
		private readonly ConfigRequest request;
		private readonly string name;

		public ConfigParser(string text)
		{
			request = new ConfigRequest(text);
			int equals = (text ?? "").IndexOf('=');
			name = (equals < 0 ? (text ?? "") : text.Substring(0, equals)).Trim();
		}

		/// <summary>The setting's name as written.</summary>
		public string GetName()
		{
			return name;
		}

		/// <summary>Whether the request names this setting (case ignored).</summary>
		public bool IsNamed(string settingName)
		{
			return request.IsNamed(settingName);
		}

		/// <summary>Whether the request reads the setting.</summary>
		public bool IsRead()
		{
			return request.IsRead();
		}

		public string GetRawValue()
		{
			return request.GetRawValue();
		}

		public bool GetBool()
		{
			return request.GetBool();
		}
	}
}
