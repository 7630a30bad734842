namespace DataAccess
{
	/// <summary>
	/// One Config request of a protocol component ("Name=Value" sets, "Name" reads), as
	/// DataChannelBase.Config hands it to ReadValue: App.Messaging's ConfigRequest under the names
	/// these components call.
	/// </summary>
	internal class QueryParser : App.Messaging.ConfigRequest
	{
		private readonly string request;

		public QueryParser(string request) : base(request)
		{
			this.request = request ?? "";
		}

		/// <summary>
		/// The text between the brackets of the setting's name ("Name[alias]=value"), such as a
		/// session id; null without brackets.
		/// </summary>
		public string GetAlias()
		{
			int equals = request.IndexOf('=');
			string name = equals < 0 ? request : request.Substring(0, equals);
			int open = name.IndexOf('[');
			int close = name.LastIndexOf(']');
			return open > 0 && close > open ? name.Substring(open + 1, close - open - 1).Trim() : null;
		}

		public bool ContainsValue(string settingName)
		{
			return Matches(settingName);
		}

		public bool HasNoSeparator()
		{
			return IsQuery();
		}

		public string GetSourceText()
		{
			return GetValue();
		}

		public string GetSourceValue()
		{
			return GetValue();
		}

		public bool ValidateTokens()
		{
			return GetBool();
		}

		public int GetCharCount()
		{
			return GetInt();
		}

		public long GetLongLength()
		{
			return GetLong();
		}
	}
}
