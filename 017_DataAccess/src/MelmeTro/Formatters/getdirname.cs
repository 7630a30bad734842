namespace MelmeTro.Formatters
{
	/// <summary>
	/// Returns the directory part of the path in the value (App.Messaging.GetDirNameFormatter).
	/// </summary>
	public class getdirname : MIRORELFormatter
	{
		public string Format(string[] values, string[] parameters)
		{
			return new App.Messaging.GetDirNameFormatter().GetValue(values, parameters);
		}
	}
}
