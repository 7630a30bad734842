/*
 * Builds and parses HTTP/2 frames. The base frame writes or reads the 9-byte header (24-bit
 * length, type, flags, stream id) around a payload, and DataFrame handles the DATA payload on top
 * of it. The subclasses here build their payload in Serialize, set type and payload, then call the
 * base Serialize to prepend the header. On input the base Deserialize runs first, and the subclass
 * then parses GetPayload.
 */
namespace App.Messaging
{
	internal class Frame
	{

		/// <summary>
		/// The type codes here and the error codes below follow HTTP/2 numbering.
		/// </summary>
		public const int DataFrameType = 0;

		public const int HeadersFrameType = 1;

		public const int PriorityFrameType = 2;

		public const int RstStreamFrameType = 3;

		public const int SettingsFrameType = 4;

		public const int PushPromiseFrameType = 5;

		public const int PingFrameType = 6;

		public const int GoAwayFrameType = 7;

		public const int WindowUpdateFrameType = 8;

		public const int ContinuationFrameType = 9;

		public const int ContinuationTypeCode = 9;

		public const int WindowUpdateTypeCode = 8;

		public const int SettingsTypeCode = 4;

		public const int NoError = 0;

		public const int ProtocolError = 1;

		public const int InternalError = 2;

		public const int FlowControlError = 3;

		public const int SettingsTimeout = 4;

		public const int StreamClosed = 5;

		public const int FrameSizeError = 6;

		public const int RefusedStream = 7;

		public const int CancelError = 8;

		public const int CompressionError = 9;

		public const int ConnectError = 10;

		public const int EnhanceYourCalm = 11;

		public const int InadequateSecurity = 12;

		public const int Http11Required = 13;

		/// <summary>
		/// Client connection preface that HTTP/2 sends before the first frame.
		/// </summary>
		public const string ConnectionPreface = "PRI * HTTP/2.0\r\n\r\nSM\r\n\r\n";

		private int payloadLength;

		private int frameType;

		private int flags;

		private int streamId;

		private byte[] payload;

		public int GetPayloadLength()
		{
			return this.payloadLength;
		}

		public int GetFrameType()
		{
			return frameType;
		}

		public int GetFlags()
		{
			return flags;
		}

		public int GetStreamId()
		{
			return this.streamId;
		}

		public byte[] GetPayload()
		{
			return payload;
		}

		public void SetFrameType(int value)
		{
			frameType = value;
		}

		public void SetFlags(int value)
		{
			flags = value;
		}

		public void SetStreamId(int value)
		{
			this.streamId = value;
		}

		public void SetPayload(byte[] value)
		{
			payload = value;
		}

		public virtual byte[] Serialize()
		{

			ByteReader buffer = new ByteReader();

			// A zero placeholder for the length keeps type, flags and stream id at fixed offsets;
			// the real value is written once the payload size is known.
			buffer.WriteInt24(0);//length
			buffer.WriteByte((byte)frameType);
			buffer.WriteByte((byte)flags);
			buffer.WriteInt32(this.streamId);

			if (payload != null)
			{
				buffer.WriteBytes(payload);
			}
			// A null payload gives a header-only 9-byte frame with length 0.
			buffer.WriteInt24At(0, payload == null ? 0 : payload.Length);//length

			return buffer.ToArray();

		}

		public virtual void Deserialize(byte[] data)
		{
			ByteReader reader = new ByteReader(data);
			this.payloadLength = reader.ReadInt24();
			frameType = reader.ReadByte() & 0x00FF;
			flags = reader.ReadByte() & 0x00FF;
			this.streamId = reader.ReadInt32();
			// Reads exactly the length given in the header; any bytes beyond it are not stored.
			payload = reader.ReadBytes(this.payloadLength);
		}
	}

	internal sealed class DataFrame : Frame
	{

		public const int EndStreamFlag = 1;

		public const int PaddedFlag = 8;//refer rfc7540 6.1.

		private int padLength;

		private byte[] data;

		public void SetPadLength(int value)
		{
			padLength = value;
		}

		public void SetData(byte[] value)
		{
			data = value;
		}

		public void CopyData(byte[] source, int offset, int length)
		{
			data = new byte[length];
			// A length of 0 leaves an empty array and never touches source.
			if (length > 0)
			{
				ArrayUtil.Copy(source, offset, data, 0, length);
			}
		}

		public int GetPadLength()
		{
			return padLength;
		}

		public byte[] GetData()
		{
			return data;
		}

		public bool IsEndStream()
		{
			return (GetFlags() & EndStreamFlag) == EndStreamFlag;
		}

		public void SetEndStream()
		{
			SetFlags(GetFlags() | EndStreamFlag);
		}

		public override byte[] Serialize()
		{

			ByteReader buffer = new ByteReader();
			// A padded payload is one pad-length byte, the data, then padLength zero bytes, with
			// flag 8 set; 3 data bytes and padLength 2 give 6 bytes. padLength is sent as a single
			// byte.
			if (padLength > 0)
			{
				buffer.WriteByte((byte)padLength);
				SetFlags(GetFlags() | 8);
			}
			buffer.WriteBytes(data);
			if (padLength > 0)
			{
				buffer.WriteBytes(new byte[padLength]);
			}

			SetFrameType(DataFrameType);
			SetPayload(buffer.ToArray());//Data

			return base.Serialize();

		}

		public override void Deserialize(byte[] frameData)
		{
			base.Deserialize(frameData);

			ByteReader reader = new ByteReader(GetPayload());

			int dataLength = GetPayloadLength();
			if ((GetFlags() & 8) == 8)
			{
				padLength = (reader.ReadByte() & 0x00FF);
				dataLength = dataLength - 1 - padLength;
				// With a payload of 10, padLength 9 leaves 0 data bytes and padLength 10 throws,
				// so dataLength cannot go negative.
				if (GetPadLength() >= GetPayloadLength())
				{
					throw new MailException(1, "PROTOCOL_ERROR: Receive Data Frame with PadLength " + GetPadLength() + " more than dataLen " + dataLength + ".");
				}
			}
			data = reader.ReadBytes(dataLength);
		}
	}
}
