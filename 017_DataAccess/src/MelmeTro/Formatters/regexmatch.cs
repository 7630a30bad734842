namespace MelmeTro.Formatters
{
	/// <summary>
	/// Returns the true value when the regular expression matches the value, else the false value (App.Messaging.RegexMatchFormatter).
	/// </summary>
	public class regexmatch : MIRORELFormatter
	{
		public string Format(string[] values, string[] parameters)
		{
			return new App.Messaging.RegexMatchFormatter().GetValue(values, parameters);
		}

		/// <summary>
		/// The value type and owner buffer of a stream record.
		/// </summary>
		internal sealed class MatchState
		{
			internal int Position;
			internal global::DataAccess.ByteBuffer6 Owner;
		}
	}
}
