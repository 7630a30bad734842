namespace MelmeTro.Formatters
{
	/// <summary>
	/// Returns the true value when the value starts with the parameter, else the false value (App.Messaging.StartsWithEvaluator).
	/// </summary>
	public partial class startswith : MIRORELFormatter
	{
		public string Format(string[] values, string[] parameters)
		{
			return new App.Messaging.StartsWithEvaluator().GetValue(values, parameters);
		}
	}
}
