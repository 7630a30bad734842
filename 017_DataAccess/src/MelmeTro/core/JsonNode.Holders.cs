namespace MelmeTro.core
{
	partial class JsonNode
	{
		/// <summary>
		/// ConnectionConfig5's lock flag, text and level, kept in a field it uses unconstructed.
		/// </summary>
		internal struct EntryState
		{
			internal bool Locked;
			internal string Text;
			internal int Level;
		}
	}
}
