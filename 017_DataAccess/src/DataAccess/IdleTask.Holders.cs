using System.Collections.Generic;

namespace DataAccess
{
	internal sealed partial class IdleTask
	{
		/// <summary>
		/// The state of the XML parser FileTransfer: its character flags (Buffer), the offsets it
		/// keeps into its text (Position, Length, Offset, Index, Width, Precision; Depth counts the
		/// characters dropped from the front), the attribute name (Text), the open elements'
		/// names (Pending), the last path looked up (Label, Column) and its switches.
		/// </summary>
		internal sealed class ParseState
		{
			internal byte[] Buffer;
			internal string Text;
			internal string Name;
			internal string Label;
			internal string Alias;
			internal CacheNode Column;
			internal Stack<PageData> Pending;
			internal int Position;
			internal int Length;
			internal int Offset;
			internal int Index;
			internal int Width;
			internal int Precision;
			internal int Depth;
			internal bool IsQuoted;
			internal bool IsEscaped;
			internal bool IsComplete;
			internal bool HasValue;
			internal bool IsNullable;
			internal bool IsUnsigned;
			internal bool IsKey;
			internal bool IsIdentity;
			internal bool IsDefault;
		}
	}
}
