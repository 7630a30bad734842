namespace MelmeTro.core
{
	/// <summary>
	/// Holds the flag state of the connection's cached property values (EvdeFenConnection.Properties):
	/// ValuesRead is set once the values are read and cleared to read them again.
	/// </summary>
	internal sealed class FormatterStateHolder
	{
		internal sealed class ConnectionStateFlags
		{
			internal bool Enabled;
			internal bool ValuesRead;
		}
	}
}
