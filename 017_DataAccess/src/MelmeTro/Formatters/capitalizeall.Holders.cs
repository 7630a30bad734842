namespace MelmeTro.Formatters
{
	public partial class capitalizeall
	{
		/// <summary>
		/// The workers, flags and file stream of a connection buffer.
		/// </summary>
		internal sealed class ConnectionBufferState
		{
			internal MelmeTro.core.j2cs.JavaVector Workers;
			internal bool StateValue;
			internal bool Flag;
			internal global::DataAccess.FileWriteStream LogStream;
		}
	}
}
