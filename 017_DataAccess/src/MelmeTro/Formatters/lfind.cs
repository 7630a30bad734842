namespace MelmeTro.Formatters
{
	/// <summary>
	/// Returns the 0-based position of the first occurrence of the parameter in the value (App.Messaging.StringSearcher).
	/// </summary>
	public partial class lfind : MIRORELFormatter
	{
		public string Format(string[] values, string[] parameters)
		{
			return new App.Messaging.StringSearcher().GetValue(values, parameters);
		}
	}
}
