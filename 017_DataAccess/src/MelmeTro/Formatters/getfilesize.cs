namespace MelmeTro.Formatters
{
	/// <summary>
	/// Returns the size in bytes of the file named by the value (App.Messaging.GetFileSizeFormatter).
	/// </summary>
	public partial class getfilesize : MIRORELFormatter
	{
		public string Format(string[] values, string[] parameters)
		{
			return new App.Messaging.GetFileSizeFormatter().GetValue(values, parameters);
		}
	}
}
