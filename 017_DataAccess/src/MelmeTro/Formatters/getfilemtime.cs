namespace MelmeTro.Formatters
{
	/// <summary>
	/// Returns the time the file named by the value was last written (App.Messaging.GetFileMTimeFormatter).
	/// </summary>
	public class getfilemtime : MIRORELFormatter
	{
		public string Format(string[] values, string[] parameters)
		{
			return new App.Messaging.GetFileMTimeFormatter().GetValue(values, parameters);
		}
	}
}
