/*
 * Builds and parses HTTP/2 PUSH_PROMISE frames, which carry a promised stream id plus a header
 * block, with optional padding. Serialize writes the raw block set by SetHeaderBlock, while
 * Deserialize also decodes the received block into GetHeaders through the context's shared HPACK
 * table.
 */
using System;
using System.Linq;

namespace App.Messaging
{
	/// <summary>
	/// PUSH_PROMISE frame (Type = 0x05)
	/// </summary>
	internal sealed class PushPromiseFrame : Frame
	{

		public const int PaddedFlag = 8;

		public const int EndHeadersFlag = 4;

		private int padLength;

		private int promisedStreamId;

		private byte[] headerBlock;

		private HpackContext context;

		public new void SetFrameType(int value)
		{
			base.SetFrameType(value);
		}

		public new void SetFlags(int value)
		{
			promisedStreamId = value;
		}

		public void SetHeaderBlock(byte[] value)
		{
			headerBlock = value;
		}

		public ObjectList3 GetHeaders()
		{
			return headers;
		}

		public bool HasEndHeaders()
		{
			return (GetFlags() & PushPromiseFrame.EndHeadersFlag) == PushPromiseFrame.EndHeadersFlag;
		}

		private ObjectList3 headers = new ObjectList3();

		public PushPromiseFrame(HpackContext value)
		{
			context = value;
		}

		public override byte[] Serialize()
		{

			ByteReader buffer = new ByteReader();
			// The padded layout is a pad-length byte, the 4-byte promised id, the block, then
			// padLength zeros, with flag 8 set.
			if (this.padLength > 0)
			{
				buffer.WriteUInt8(this.padLength);
				base.SetFlags(GetFlags() | 8);
			}
			buffer.WriteInt32(promisedStreamId);
			buffer.WriteBytes(headerBlock);
			if (this.padLength > 0)
			{
				buffer.WriteBytes(new byte[this.padLength]);
			}

			base.SetFrameType(PushPromiseFrameType);
			SetPayload(buffer.ToArray());//Headers

			return base.Serialize();
		}

		public override void Deserialize(byte[] data)
		{
			base.Deserialize(data);

			ByteReader reader = new ByteReader(GetPayload());

			int dataLength = GetPayloadLength();
			if ((GetFlags() & 8) == 8)
			{
				this.padLength = (reader.ReadByte() & 0x00FF);
				dataLength = dataLength - 1 - this.padLength;
			}
			// At least 4 bytes must remain for the promised id. A payload of 20 with padLength 5
			// leaves 14, which gives a 10-byte block; padLength 16 leaves 3 and throws.
			if (dataLength < 4)
			{
				throw new MailException(1, "PROTOCOL_ERROR: Received PushPromiseFrame has padLength greater than dataLength");
			}
			promisedStreamId = reader.ReadInt32();
			headerBlock = reader.ReadBytes(dataLength - 4);//PromisedStreamID 4byte
			headers = HeadersFrame.DecodeHeaders(headerBlock, 0, headerBlock.Length, context.Table);
		}

	}
}
