namespace MelmeTro.Formatters
{
	/// <summary>
	/// Formats the numeric value, a ratio, as a percentage (App.Messaging.PercentageFormatter).
	/// </summary>
	public class percentage : MIRORELFormatter
	{
		public string Format(string[] values, string[] parameters)
		{
			return new App.Messaging.PercentageFormatter().GetValue(values, parameters);
		}

		/// <summary>
		/// The mode, text, port and validation flag of a data connection.
		/// </summary>
		internal sealed class DataConnectionState
		{
			internal int Mode;
			internal string ActiveText;
			internal int RemotePort;
			internal bool Validated;
		}
	}
}
