namespace MelmeTro.Formatters
{
	/// <summary>
	/// Returns the leftmost characters of the value (the LEFT function as a formatter) (App.Messaging.LeftFunction3).
	/// </summary>
	public class left : MIRORELFormatter
	{
		public string Format(string[] values, string[] parameters)
		{
			return new App.Messaging.LeftFunction3().GetValue(values, parameters);
		}

		/// <summary>
		/// The state text and status counter of a session connector.
		/// </summary>
		internal sealed class SessionConnectorState
		{
			internal string StateText;
			internal byte StatusCode;
		}
	}
}
