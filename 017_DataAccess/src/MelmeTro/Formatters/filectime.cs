namespace MelmeTro.Formatters
{
	/// <summary>
	/// Returns the creation time of the file named by the value (App.Messaging.GetFileCTimeFormatter).
	/// </summary>
	public partial class filectime : MIRORELFormatter
	{
		public string Format(string[] values, string[] parameters)
		{
			return new App.Messaging.GetFileCTimeFormatter().GetValue(values, parameters);
		}
	}
}
