namespace MelmeTro.Formatters
{
	/// <summary>
	/// Joins the values with the separator (a comma by default) (App.Messaging.ImplodeFormatter).
	/// </summary>
	public class implode : MIRORELFormatter
	{
		public string Format(string[] values, string[] parameters)
		{
			return new App.Messaging.ImplodeFormatter().GetValue(values, parameters);
		}
	}
}
