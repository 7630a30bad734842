namespace MelmeTro
{
	/// <summary>
	/// The script's value helpers: 015's ValueConverter3 under the name 017's operations call.
	/// </summary>
	public static class MIRORELUtils
	{
		/// <summary>
		/// 1, yes and true are true, 0, no, false and null false, ignoring case; anything else is
		/// refused.
		/// </summary>
		public static bool GetAsBool(string value)
		{
			return App.Messaging.ValueConverter3.ParseBool(value);
		}
	}
}
