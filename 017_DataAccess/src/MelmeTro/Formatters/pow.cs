namespace MelmeTro.Formatters
{
	/// <summary>
	/// Raises the numeric value to the power of the parameter (App.Messaging.PowFormatter).
	/// </summary>
	public class pow : MIRORELFormatter
	{
		public string Format(string[] values, string[] parameters)
		{
			return new App.Messaging.PowFormatter().GetValue(values, parameters);
		}
	}
}
