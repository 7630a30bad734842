namespace MelmeTro.Formatters
{
	/// <summary>
	/// Makes an image tag showing the value (0 to 100) on a meter of the Google chart API (App.Messaging.GoogleMeterFormatter).
	/// </summary>
	public class googlemeter : MIRORELFormatter
	{
		public string Format(string[] values, string[] parameters)
		{
			return new App.Messaging.GoogleMeterFormatter().GetValue(values, parameters);
		}

		/// <summary>
		/// Positions and lengths of a payload or match scan, and key derivation settings.
		/// </summary>
		internal sealed class ScanState
		{
			internal int MatchIndex;
			internal int MatchEnd;
			internal int MatchStart;
			internal int Algorithm;
			internal int Iterations;
			internal int Mode;
		}
	}
}
