namespace MelmeTro.Formatters
{
	/// <summary>
	/// Returns the value as text (the STR function as a formatter) (App.Messaging.StrFunction2).
	/// </summary>
	public partial class str : MIRORELFormatter
	{
		public string Format(string[] values, string[] parameters)
		{
			return new App.Messaging.StrFunction2().GetValue(values, parameters);
		}
	}
}
