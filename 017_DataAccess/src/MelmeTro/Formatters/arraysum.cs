namespace MelmeTro.Formatters
{
	/// <summary>
	/// Returns the sum of the values, unparsable ones counted as 0 (App.Messaging.ArraySumFormatter).
	/// </summary>
	public partial class arraysum : MIRORELFormatter
	{
		public string Format(string[] values, string[] parameters)
		{
			return new App.Messaging.ArraySumFormatter().GetValue(values, parameters);
		}

		/// <summary>
		/// The text, its length and delimiters of a string enumeration.
		/// </summary>
		internal sealed class ReaderState
		{
			internal bool DelimitersChanged;
			internal string Text;
			internal int MaxPosition;
			internal string Delimiters;
		}
	}
}
