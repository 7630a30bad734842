/*
 * Returns each byte from the wrapped source by calling its method with argument 8, after first
 * calling the cursor when the source's check returns true.
 */
namespace DataAccess
{
	internal sealed class ChecksumReader : ByteStream
	{
		private InnerStream2 source = null;

		private JoinClauseParser.ParserState state;

		public ChecksumReader(InnerStream2 a, OutputStream b)
		{
			source = a;
			state.cursor = b;
		}

		public override int ReadByte()
		{
			if (source.ႠႳ())
			{
				state.cursor.ႠႳ();
			}
			return source.ႠႥ(8);
		}
	}
}
