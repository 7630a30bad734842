namespace DataAccess
{
	/// <summary>
	/// Outer type of a holder the obfuscator moved here; nothing else is declared under this name.
	/// </summary>
	internal partial class NumberBase
	{
		/// <summary>
		/// JsonpEventRelay's state: its parser and writer, the input and output streams with their
		/// close settings, the output file, and the pretty-print and validate flags. A value type,
		/// since the relay uses its field without creating it.
		/// </summary>
		internal struct ConnectionState2
		{
			internal ColumnReader3 Parser;
			internal EscapingWriter Writer;
			internal ByteStream InputStream;
			internal ByteStream OutputStream;
			internal bool CloseInputStream;
			internal bool CloseOutput;
			internal string OutputFile;
			internal bool PrettyPrint;
			internal bool Validate;
		}
	}
}
