/*
 * Carries the next piece of a header block. Serialize sends the raw headerBlock as the payload
 * under type 9. Deserialize keeps the whole payload as headerBlock and decodes it into headers
 * using the context's table.
 */
using System;
using System.Linq;

namespace App.Messaging
{
	/// <summary>
	/// CONTINUATION frame (Type = 0x09)
	/// </summary>
	internal sealed class ContinuationFrame : Frame
	{

		/// <summary>
		/// END_HEADERS
		/// </summary>
		public const int EndHeadersFlag = 4;

		private byte[] headerBlock;

		private HpackContext context;

		public void SetHeaderBlock(byte[] value)
		{
			this.headerBlock = value;
		}

		/// <summary>
		/// Hides the base GetPayload and returns headerBlock, so Deserialize calls
		/// base.GetPayload() to reach the received bytes.
		/// </summary>
		public new byte[] GetPayload()
		{
			return this.headerBlock;
		}

		public ObjectList3 GetHeaders()
		{
			return headers;
		}

		public bool HasEndHeaders()
		{
			return (GetFlags() & ContinuationFrame.EndHeadersFlag) == ContinuationFrame.EndHeadersFlag;
		}

		private ObjectList3 headers = new ObjectList3();

		public ContinuationFrame(HpackContext value)
		{
			context = value;
		}

		public override byte[] Serialize()
		{

			ByteReader buffer = new ByteReader();
			buffer.WriteBytes(this.headerBlock);

			SetFrameType(ContinuationFrameType);
			SetPayload(buffer.ToArray());//HeaderBlockFragment

			return base.Serialize();

		}

		public override void Deserialize(byte[] data)
		{
			base.Deserialize(data);

			ByteReader reader = new ByteReader(base.GetPayload());
			this.headerBlock = reader.ReadRemaining();

			// Decoding can add entries to context.Table, so the order in which frames sharing that
			// table are decoded changes later index lookups.
			headers = HeadersFrame.DecodeHeaders(this.headerBlock, 0, GetPayloadLength(), context.Table);

		}

	}
}
