namespace MelmeTro.Formatters
{
	/// <summary>
	/// Divides the numeric value by the parameter (App.Messaging.DivideFormatter).
	/// </summary>
	public class divide : MIRORELFormatter
	{
		public string Format(string[] values, string[] parameters)
		{
			return new App.Messaging.DivideFormatter().GetValue(values, parameters);
		}
	}
}
