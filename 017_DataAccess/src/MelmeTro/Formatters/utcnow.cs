namespace MelmeTro.Formatters
{
	/// <summary>
	/// Returns the current UTC date and time (App.Messaging.UtcNowFormatter).
	/// </summary>
	public class utcnow : MIRORELFormatter
	{
		public string Format(string[] values, string[] parameters)
		{
			return new App.Messaging.UtcNowFormatter().GetValue(values, parameters);
		}

		/// <summary>
		/// The stream a delegating stream writes through.
		/// </summary>
		internal sealed class StreamHolder
		{
			internal System.IO.Stream Stream;
		}
	}
}
