namespace MelmeTro.Formatters
{
	/// <summary>
	/// Rounds the numeric value to the number of decimals (0 by default) (App.Messaging.RoundFormatter).
	/// </summary>
	public partial class round : MIRORELFormatter
	{
		public string Format(string[] values, string[] parameters)
		{
			return new App.Messaging.RoundFormatter().GetValue(values, parameters);
		}
	}
}
