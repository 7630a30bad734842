/*
 * Base reader behaviour, with the expected tag Level set to 2.
 */
namespace DataAccess
{
	internal class FixedReader : BufferReader
	{
		public FixedReader()
		{
			this.Level = 2;
		}

		public override void Accept(ByteBuffer4 buffer)
		{
			buffer.WriteTagged(this.Payload, this.Level);
		}
	}
}
