namespace MelmeTro.Formatters
{
	/// <summary>
	/// Returns the full path of the path in the value (App.Messaging.GetFullPathFormatter). Codes
	/// is a table of the obfuscator's control flow (not filled here).
	/// </summary>
	public class fullpath : MIRORELFormatter
	{
		internal static byte[] Codes;

		public string Format(string[] values, string[] parameters)
		{
			return new App.Messaging.GetFullPathFormatter().GetValue(values, parameters);
		}
	}
}
