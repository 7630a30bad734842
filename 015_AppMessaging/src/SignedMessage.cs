/*
 * Encodes Version, Ticket, Sequence, Signature and Checksum, in that order, into one byte array,
 * with each array preceded by its length; a null array is written as length 0 with no bytes
 * following.
 */
namespace App.Messaging
{
	internal sealed class SignedMessage
	{
		public byte[] Encode()
		{
			ByteWriter nameByteBuf = new ByteWriter();
			nameByteBuf.bi(Version);

			int ticketLength = Ticket == null ? 0 : Ticket.Length;
			nameByteBuf.bi(ticketLength);
			if (ticketLength > 0)
			{
				nameByteBuf.F(Ticket);
			}
			nameByteBuf.bi(Sequence);

			int signatureLength = Signature == null ? 0 : Signature.Length;
			nameByteBuf.bi(signatureLength);
			if (signatureLength > 0)
			{
				nameByteBuf.F(Signature);
			}
			int checksumLength = Checksum == null ? 0 : Checksum.Length;
			nameByteBuf.bi(checksumLength);
			if (checksumLength > 0)
			{
				nameByteBuf.F(Checksum);
			}
			return nameByteBuf.y();
		}

		public int Version;
		public byte[] Ticket;
		public int Sequence;
		public byte[] Signature;
		public byte[] Checksum;
	}
}
