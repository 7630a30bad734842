/*
 * Element with tag 2 that writes its raw Buffer bytes as integer content.
 */
namespace DataAccess
{
	using System;

	internal class ShortMessage : MessageBase
	{
		static ShortMessage()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		public ShortMessage()
		{
			Length = 2;
		}

		public override void WriteTo(ByteBuffer4 buffer)
		{
			buffer.WriteIntegerBytes(Buffer, Length);
		}
	}
}
