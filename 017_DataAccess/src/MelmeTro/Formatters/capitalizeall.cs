namespace MelmeTro.Formatters
{
	/// <summary>
	/// Makes the first character of every word of the value upper case (App.Messaging.CapitalizeAllFormatter).
	/// </summary>
	public partial class capitalizeall : MIRORELFormatter
	{
		public string Format(string[] values, string[] parameters)
		{
			return new App.Messaging.CapitalizeAllFormatter().GetValue(values, parameters);
		}
	}
}
