/*
 * Element whose tag is 5 and whose content must be empty: it writes a null element and rejects any
 * parsed body whose content length is nonzero.
 */
namespace DataAccess
{
	internal sealed class IntegerMessage : MessageBase
	{
		static IntegerMessage()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		public IntegerMessage()
		{
			Length = 5;
		}

		public override void WriteTo(ByteBuffer4 buffer)
		{
			buffer.WriteNull(Length);
		}

		protected internal override int ParseBody(byte[] data, int offset)
		{
			if (Count != 0)
			{
				throw new AppException(446, nsoftware.IPWorks.ECertMgr.DecodeString(offset, 0, 675232772));
			}

			return offset;
		}
	}
}
