namespace DataAccess
{
	internal partial class FormatterStateHolder
	{
		/// <summary>
		/// The one-flag holder that about 15 classes keep a bool in (DecryptingStream3's empty-fill
		/// flag, session and parser states ...). Each caller sets and reads its flag under its own
		/// name, so every name is a field here.
		/// </summary>
		internal sealed class ConnectionStateFlags
		{
			internal bool Ⴐ;
			internal bool IsSet;
			internal bool Active;
			internal bool Enabled;
			internal bool ExcludeMarked;
			internal bool Grouped;
			internal bool Started;
		}
	}
}
