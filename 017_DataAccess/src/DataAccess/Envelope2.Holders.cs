namespace DataAccess
{
	internal partial class Envelope2
	{
		/// <summary>
		/// The envelope's flag (SetConfigFlag sets it, GetCrLf reads it), on when the envelope is made.
		/// </summary>
		internal sealed class SessionState
		{
			internal bool Enabled;
		}
	}
}
