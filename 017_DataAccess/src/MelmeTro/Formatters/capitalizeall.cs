namespace MelmeTro.Formatters
{
	/// <summary>
	/// Makes the first character of every word of the value upper case (App.Messaging.CapitalizeAllFormatter).
	/// </summary>
	public class capitalizeall : MIRORELFormatter
	{
		public string Format(string[] values, string[] parameters)
		{
			return new App.Messaging.CapitalizeAllFormatter().GetValue(values, parameters);
		}

		/// <summary>
		/// The workers, flags and file stream of a connection buffer.
		/// </summary>
		internal sealed class fx
		{
			internal MelmeTro.core.j2cs.JavaVector Ⴈ;
			internal bool Ⴃ;
			internal bool Ⴗ;
			internal global::DataAccess.FileWriteStream Ⴐ;
		}
	}
}
