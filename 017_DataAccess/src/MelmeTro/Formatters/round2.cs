namespace MelmeTro.Formatters
{
	/// <summary>
	/// Rounds the value (the ROUND function as a formatter) (App.Messaging.RoundFunction2).
	/// </summary>
	public class round2 : MIRORELFormatter
	{
		public string Format(string[] values, string[] parameters)
		{
			return new App.Messaging.RoundFunction2().GetValue(values, parameters);
		}

		/// <summary>
		/// The delimiters, their highest character and the skip flag of a tokenizer.
		/// </summary>
		internal sealed class TokenizerState
		{
			internal string Delimiters;
			internal char MaxDelimiter;
			internal bool DelimitersChanged;
		}
	}
}
