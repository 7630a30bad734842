namespace MelmeTro.Formatters
{
	/// <summary>
	/// Returns the true value when the value is greater than the parameter, else the false value (App.Messaging.IsGreaterFormatter).
	/// </summary>
	public class isgreater : MIRORELFormatter
	{
		public string Format(string[] values, string[] parameters)
		{
			return new App.Messaging.IsGreaterFormatter().GetValue(values, parameters);
		}
	}
}
