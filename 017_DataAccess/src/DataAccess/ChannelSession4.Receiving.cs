/*
 * Parses incoming protocol records. ProcessMessage either reads a record header or, while the
 * context holds an IV, builds a handshake record from that IV. It may decrypt the record first,
 * then sends it to the change-cipher-spec, alert, handshake or application-data handler by content
 * type 20 to 23. Unknown types go to ReadHeader when retryCount is 2; it accepts only message type
 * 1 and copies that payload into a new outputBuffer. ComputeSize measures a length-prefixed
 * structure by reading through it. ApplyXorMask XORs a 64-bit mask into the last eight bytes of
 * the array that ByteConverter.CopyBytes returns.
 */
using MelmeTro.core.j2cs;

namespace DataAccess
{
	internal sealed partial class ChannelSession4
	{
		/// <summary>
		/// Returns the bytes consumed while advancing buffer; with no prefix and dataLength 3, the
		/// result is 4+4+2+3 plus what ReadValues reports.
		/// </summary>
		int ComputeSize(BinaryBuffer buffer)
		{
			int size = 0;

			buffer.ReadInt32();
			size += 4;

			buffer.ReadInt32();
			size += 4;

			// The prefix, with its one-byte length, is read only for this transform version.
			bool hasPrefix = (context.Transform.Version == 32533);

			if (hasPrefix)
			{
				int prefixLength = buffer.ReadByte();
				size++;
				buffer.ReadBytes(prefixLength);
				size += prefixLength;
			}

			int dataLength = buffer.ReadInt16();
			size += 2;
			var data = buffer.ReadBytes(dataLength);
			size += data.Length;

			var types = new JavaVector();
			var values = new JavaVector();
			size += ReadValues(buffer, 2, 2, 2, types, values);

			return size;
		}

		void ProcessMessage(BinaryBuffer message)
		{
			BinaryBuffer record = message;
			byte contenttype = 0;
			int length = 0;

			// At retryCount 20 the whole message is delivered raw, with no parsing or decryption.
			if (retryCount == 20)
			{
				DeliverData(record.GetBuffer(), 0, record.GetLength());
				return;
			}

			contenttype = record.PeekByte(0);

			// Before the session is ready, only records whose first byte is 23 are decrypted.
			bool decrypt = session != null && session.CanEncryptRecords() && (IsReady || contenttype == 23);
			if (decrypt)
			{
				record = DecryptRecord(record);
			}

			int version;
			if (session != null)
				version = session.Version;
			else if (context.Transform != null)
				version = context.Transform.Version;
			else
				version = GetProtocolVersion();

			if (context.Iv != null)
			{
				byte[] combined = ResourceTables.ConcatBytes(context.Iv, record.ReadTail(5));
				record = new BinaryBuffer(combined);
				contenttype = 22;
				length = combined.Length;
				// Clearing the IV means it is used once, and later records are read with their own
				// headers.
				context.Iv = null;
			}
			else
			{
				contenttype = record.ReadByte();
				version = record.ReadInt16();
				length = record.ReadInt16();
			}

			switch (contenttype)
			{
				case 20:
					{
						ProcessChangeCipherSpec();
						break;
					}
				case 21:
					{
						ProcessAlert(record);
						break;
					}
				case 22:
					{
						ProcessHandshakeRecord(record, length);
						break;
					}
				case 23:
					{
						ProcessApplicationData(record, length);
						break;
					}
				default:
					{
						if (retryCount == 2)
						{
							ReadHeader(message);
							break;
						}
						throw new ProtocolException(278, nsoftware.IPWorks.ECertMgr.Ⴍ(1, 5, 675224331));
					}
			}
		}

		void ReadHeader(BinaryBuffer buffer)
		{
			buffer.Rewind();
			// The top bit is masked off, so 0x8010 gives 16, which must fit within the bytes after
			// the two-byte prefix.
			int prefix = buffer.ReadInt16() & 32767;
			if (prefix > buffer.GetLength() - 2)
			{
				throw new ProtocolException(278, nsoftware.IPWorks.ECertMgr.Ⴍ(12, 1, 675224403));
			}
			byte messagetype = buffer.ReadByte();
			switch (messagetype)
			{
				case 1:
					   {
						outputBuffer = new BinaryBuffer();
						AppendPayload(messagetype, buffer, 2, prefix);
						ReadServerResponse(buffer);
						break;
					}
				default:
					   {
						throw new ProtocolException(278, nsoftware.IPWorks.ECertMgr.Ⴍ(12, 1, 675224403));
					}
			}
		}

		void AppendPayload(byte type, BinaryBuffer buffer, int offset, int count)
		{
			bool isEmpty = false;
			// Type 0 leaves outputBuffer unchanged.
			isEmpty = type == 0;
			if (!isEmpty)
			{
				outputBuffer.WriteRange(buffer.GetBuffer(), offset, count);
			}
		}

		internal byte[] ApplyXorMask(byte[] source, long mask)
		{
			object key = ByteConverter.CopyBytes(source);
			int i = 0;
			// Mask byte i goes to index Length-1-i, so the lowest mask byte lands on the last
			// element, and source needs at least eight bytes.
			while (i < 8)
			{
				((byte[])key)[((byte[])key).Length - i - 1] ^= (byte)((mask >> i * 8) & 0xFFL);
				i++;
			}
			return ((byte[])key);
		}
	}
}
