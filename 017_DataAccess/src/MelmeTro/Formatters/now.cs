namespace MelmeTro.Formatters
{
	/// <summary>
	/// Returns the current date and time in the format given (App.Messaging.DateTimeEvaluator).
	/// </summary>
	public class now : MIRORELFormatter
	{
		public string Format(string[] values, string[] parameters)
		{
			return new App.Messaging.DateTimeEvaluator().GetValue(values, parameters);
		}
	}
}
