namespace MelmeTro.Formatters
{
	/// <summary>
	/// Returns the extension of the path in the value (App.Messaging.GetFileExtFormatter).
	/// </summary>
	public class getfileext : MIRORELFormatter
	{
		public string Format(string[] values, string[] parameters)
		{
			return new App.Messaging.GetFileExtFormatter().GetValue(values, parameters);
		}
	}
}
