namespace MelmeTro.Formatters
{
	/// <summary>
	/// Subtracts the parameter (1 by default) from the numeric value (App.Messaging.SubtractFormatter).
	/// </summary>
	public class subtract : MIRORELFormatter
	{
		public string Format(string[] values, string[] parameters)
		{
			return new App.Messaging.SubtractFormatter().GetValue(values, parameters);
		}
	}
}
