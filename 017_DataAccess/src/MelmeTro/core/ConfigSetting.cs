using App.Messaging;

namespace MelmeTro.core
{
	/// <summary>
	/// One Config request of a component ("Name=Value" sets, "Name" reads): App.Messaging's
	/// ConfigRequest under this part's names.
	/// </summary>
	internal class ConfigSetting : ConfigRequest
	{
		public ConfigSetting(string request) : base(request)
		{
		}

		/// <summary>
		/// The setting's name.
		/// </summary>
		public string GetProperty()
		{
			string request = ToString();
			int equals = request.IndexOf('=');
			return equals < 0 ? request : request.Substring(0, equals);
		}

		public string GetValueAsString()
		{
			return GetValue();
		}

		public bool GetValueAsBoolean()
		{
			return GetBool();
		}

		public int GetValueAsInteger()
		{
			return GetInt();
		}

		public long GetValueAsLong()
		{
			return GetLong();
		}
	}
}
