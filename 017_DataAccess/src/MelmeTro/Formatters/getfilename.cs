namespace MelmeTro.Formatters
{
	/// <summary>
	/// Returns the file name part of the path in the value (App.Messaging.GetFileNameFormatter).
	/// </summary>
	public class getfilename : MIRORELFormatter
	{
		public string Format(string[] values, string[] parameters)
		{
			return new App.Messaging.GetFileNameFormatter().GetValue(values, parameters);
		}
	}
}
