/*
 * Collects serialized TDS tokens in a fixed-size buffer that starts with an 8-byte packet header,
 * and sends full packets to an ISocketWriter as the buffer fills. Each public Write method resets
 * the shared TdsWriter, serializes one token into it and passes the bytes to WriteData, which
 * splits them across as many packets as needed. FinishPacket then sends the partly filled last
 * packet with its end flag and real length. Two ISocketWriter adapters follow: one forwards to a
 * TdsSession while it is open, the other hands bytes to a TLS handler as plaintext.
 */
using System;
using TDS.Core;
using MelmeTro.core;
using System.Data;
using System.Text;

namespace DataAccess
{
	internal abstract class TdsPacketWriter
	{
		protected MelmeTro.core.ISocketWriter SocketWriter;
		protected byte[] Buffer;
		/// <summary>
		/// Counts bytes in Buffer including the 8 header bytes, so it is 8 right after a header is
		/// laid down and Buffer.Length when a packet is full.
		/// </summary>
		protected int BytesWritten = 0;
		protected short PacketType;
		/// <summary>
		/// Set once in the constructor; decides whether WriteData sends each full middle packet as
		/// one Write or as a header followed by a slice of the source.
		/// </summary>
		private bool isSmpWriter;
		/// <summary>
		/// Written big-endian into header bytes 4 and 5; the packet length itself goes into bytes 2
		/// and 3 at send time.
		/// </summary>
		protected short PacketLength;
		protected short PacketId;
		protected bool IsPending;
		/// <summary>
		/// Shared scratch serializer: every Write method resets it first, so calls on one instance
		/// must not overlap.
		/// </summary>
		protected TDSWriter TdsWriter = new TDSWriter();

		public abstract void SendPacket();
		public abstract void BeginPacket(short num1, short num2, long num);
		public abstract void HandleResult(MelmeTro.core.ITDSResult result);
		public abstract long GetMessageLength();

		/// <summary>
		/// size is the whole packet including the header and must exceed 8, or WriteData has no
		/// payload room; the stream argument is stored in PacketLength.
		/// </summary>
		protected TdsPacketWriter(int size, short type, short stream, MelmeTro.core.ISocketWriter s)
		{
			Buffer = new byte[size];
			PacketType = type;
			PacketLength = stream;
			SocketWriter = s;
			PacketId = 1;
			IsPending = false;
			isSmpWriter = s is MelmeTro.core.SmpWriter;

			FlushReset();
		}

		/// <summary>
		/// Lays down the header at the start of Buffer and adds 8 to BytesWritten, so callers must
		/// have zeroed BytesWritten first. The status byte is cleared to 0 and bytes 2 and 3 are
		/// left as they were. Only the low byte of PacketType and PacketId is kept; a PacketLength
		/// of 0x0102 becomes bytes 0x01 and 0x02.
		/// </summary>
		private void FlushReset()
		{
			Buffer[0] = (byte)(0xff & PacketType);
			Buffer[1] = 0;
			Buffer[4] = (byte)(0xff & (PacketLength >> 8));
			Buffer[5] = (byte)(0xff & PacketLength);
			Buffer[6] = (byte)(0xff & PacketId);
			Buffer[7] = 0;
			BytesWritten += 8;
		}

		protected void WriteData(byte[] src, int index, int count)
		{
			// Room left in the current packet. With a 512-byte buffer holding 8 bytes and count
			// 1200, 504 bytes fill this packet, one middle packet takes 504 more, and the last 192
			// stay buffered with BytesWritten at 200.
			int num = Buffer.Length - BytesWritten;
			if(num >= count)
			{
				TimeHelper.CopyBlock(src, index, Buffer, BytesWritten, count);
				BytesWritten += count;
				return;
			}

			TimeHelper.CopyBlock(src, index, Buffer, BytesWritten, num);
			// Stamps the full buffer length into bytes 2 and 3; FlushReset never touches them, so
			// the middle packets in the loop below reuse this value.
			Remote.Common.CoreWriter.Write2Bytes_BE(Buffer, 2, Buffer.Length);
			SocketWriter.Write(Buffer, 0, Buffer.Length);
			BytesWritten = 0;
			index += num;
			count -= num;

			// Payload room in each packet after its header.
			int len = Buffer.Length - 8;
			// Strictly greater, so a remainder of exactly len stays buffered for a later write or
			// FinishPacket instead of being sent here.
			while(count > len)
			{
				FlushReset();
				// An SmpWriter gets the whole packet in one Write call; other writers get the 8
				// header bytes and then the source slice as two calls.
				if(isSmpWriter)
				{
					TimeHelper.CopyBlock(src, index, Buffer, BytesWritten, len);
					SocketWriter.Write(Buffer, 0, Buffer.Length);
				}
				else
				{
					SocketWriter.Write(Buffer, 0, BytesWritten);
					SocketWriter.Write(src, index, len);
				}
				BytesWritten = 0;
				index += len;
				count -= len;
			}

			// The remainder now fits, because count is at most len.
			FlushReset();
			TimeHelper.CopyBlock(src, index, Buffer, BytesWritten, count);
			BytesWritten += count;
		}
		
		/// <summary>
		/// Marks the buffered packet as the last one by setting status byte 1 to 1, stamps its
		/// actual length and sends it. Does nothing when BytesWritten is 0.
		/// </summary>
		protected void FinishPacket()
		{
			if(BytesWritten > 0)
			{
				Buffer[1] = 1;
				Remote.Common.CoreWriter.Write2Bytes_BE(Buffer, 2, BytesWritten);
				SocketWriter.Write(Buffer, 0, BytesWritten);
				BytesWritten = 0;
			}
		}

		public void WriteEnvChange()
		{
			TdsWriter.Reset();
			// Both value arguments are passed as null.
			TDSProtocol.WriteENVCHANGE(TdsWriter, 0x12, (byte[])null, (byte[])null);
			byte[] buffer = TdsWriter.GetBytes();
			WriteData(buffer, 0, buffer.Length);
		}

		public bool GetIsPending()
		{
			return IsPending;
		}

		public void SetIsPending(bool value)
		{
			IsPending = value;
		}

		public void WriteDoneInProc(long sourceBufferId, short direction, short paramCount, long paramNum)
		{
			byte[] buffer;
			TdsWriter.Reset();
			TDSProtocol.WriteDONEINPROC(TdsWriter, sourceBufferId, direction, paramCount, paramNum);
			buffer = TdsWriter.GetBytes();
			WriteData(buffer, 0, buffer.Length);
		}

		public void WriteDoneProc(long rowCount, short cmdType, short rpcCount, long rpcNum)
		{
			byte[] buffer;
			TdsWriter.Reset();
			TDSProtocol.WriteDONEPROC(TdsWriter, rowCount, cmdType, rpcCount, rpcNum);
			buffer = TdsWriter.GetBytes();
			WriteData(buffer, 0, buffer.Length);
		}

		public void WriteError(long num, int u, byte ex, byte lvl, string msg, string server, string proc, int line)
		{
			TdsWriter.Reset();
			TDSProtocol.WriteERROR(TdsWriter, num, u, ex, lvl, msg, server, proc, line);
			byte[] buffer = TdsWriter.GetBytes();
			WriteData(buffer, 0, buffer.Length);
		}

		public void WriteReturnValue(long num, short s, string name, byte status, int ui, short u1, TDS_TYPE_INFO typeInfo, object obj)
		{
			TdsWriter.Reset();
			TDSProtocol.WriteRETURNVALUE(TdsWriter, num, s, name, status, ui, u1, typeInfo, obj);
			byte[] buffer = TdsWriter.GetBytes();
			WriteData(buffer, 0, buffer.Length);
		}

		public void WriteColumnInfo(long eventnum, TDS.Core.TDS_COLLATION collate, string[] db, MelmeTro.core.TDSFieldInfo[] infos)
		{
			TdsWriter.Reset();
			BuildColumnMetadata(eventnum, collate, db, infos, TdsWriter);
			byte[] buffer = TdsWriter.GetBytes();
			WriteData(buffer, 0, buffer.Length);
		}

		/// <summary>
		/// Writes the column-metadata token into _out and returns the same per-column facts as
		/// parallel arrays indexed like infos; WriteColumnInfo ignores the returned object. A null
		/// infos throws at the Length read.
		/// </summary>
		protected ColumnMetadata BuildColumnMetadata(long eventnum, TDS.Core.TDS_COLLATION collate, string[] db, MelmeTro.core.TDSFieldInfo[] infos, TDSWriter _out)
		{
			int num2;
			ColumnMetadata info = new ColumnMetadata(); 
			
			
			num2 = infos.Length;
			info.Types = new byte[num2];
			info.Sizes = new short[num2];
			info.Precisions = new byte[num2];
			info.Scales = new byte[num2];
			info.KeyFlags = new bool[num2];
			info.ColumnNames = new string[num2];

			//write ColMetadata header
			int j = 0;
			_out.Write1Byte(0x81);
			// Zero columns are sent as the count 0xffff rather than 0.
			if(num2==0) _out.Write2Bytes_LE(0xffff); // no metadata
			else _out.Write2Bytes_LE(num2);

			for(int i=0; i<num2; i++)
			{
				MelmeTro.core.TDSFieldInfo inf = infos[i];
				// Status bits are 1 for nullable, 8 for writable and 16 for key, so a nullable,
				// writable key column gives 1|8|16 = 25.
				byte _status = (byte)0;

				if(inf.IsNullable)
					_status |= (byte)1;
				if(!inf.IsReadOnly)
					_status |= (byte)8;

				//keys are special
				if(inf.IsKey)
					_status |= (byte)16;

				// The casts are unchecked by default, so a ColumnSize above 32767 or a Precision
				// above 255 wraps.
				TDSProtocol.WriteColumnData(_out, eventnum, db, inf.ColumnName, 0, inf.TDSType, (short)inf.ColumnSize, (byte)inf.Precision, (byte)inf.Scale, (byte)_status, collate);
				info.Types[j] = inf.TDSType;
				info.Sizes[j] = (short)inf.ColumnSize;
				info.Precisions[j] = (byte)inf.Precision;
				info.Scales[j] = (byte)inf.Scale;
				info.KeyFlags[j] = inf.IsKey;
				info.ColumnNames[j] = inf.ColumnName;
				// j always equals i here.
				j++;
			}

			return info;
		}

		/// <summary>
		/// Holder for the parallel arrays that BuildColumnMetadata fills, with one entry per column
		/// in each array.
		/// </summary>
		public sealed class ColumnMetadata
		{
			public byte[] Types;
			public short[] Sizes;
			public byte[] Precisions;
			public byte[] Scales;
			public bool[] KeyFlags;
			public string[] ColumnNames;
		}

		public void WriteReturnStatus(int retStatus)
		{
			TdsWriter.Reset();
			TDSProtocol.WriteRETURNSTATUS(TdsWriter, retStatus);
			byte[] buffer = TdsWriter.GetBytes();
			WriteData(buffer, 0, buffer.Length);
		}

		/// <summary>
		/// Each field adds three bytes: its 1-based position (which wraps past 255 in the byte
		/// cast), a table byte and a status byte.
		/// </summary>
		public void WriteColInfo(MelmeTro.core.TDSFieldInfo[] fields)
		{
			byte[] buffer;
			int i;

			//colinfo token
			TdsWriter.Reset();
			TdsWriter.Write1Byte((byte)0xA5);
			TdsWriter.Write2Bytes_LE((short)0x00); //length, filled in below
			for(i=0; i<fields.Length; i++)
			{
				TdsWriter.Write1Byte((byte)(i+1)); //position 
				// Ordinal, case-sensitive match: only a column named exactly id gets table 0 and
				// status 0x14, whatever its IsKey.
				if("id" == fields[i].ColumnName)
				{
					TdsWriter.Write1Byte((byte)0x00); //table
					TdsWriter.Write1Byte((byte)0x14); //status
				}
				else
				{
					TdsWriter.Write1Byte((byte)0x01); //table
					if(fields[i].IsKey)
						TdsWriter.Write1Byte((byte)0x08);
					else
						TdsWriter.Write1Byte((byte)0x00); //status   
				}
			}
			buffer = TdsWriter.GetBytes();
			// Patches the placeholder with the length that follows the 3-byte token and length
			// prefix; two fields give 9 bytes and a length of 6.
			Remote.Common.CoreWriter.Write2Bytes_LE(buffer, 1, buffer.Length - 3);
			WriteData(buffer, 0, buffer.Length);
		}

		public void WriteTabName(long num, string[] name)
		{
			TdsWriter.Reset();
			TDSProtocol.WriteTABNAME(TdsWriter, num, name);
			byte[] buffer = TdsWriter.GetBytes();
			WriteData(buffer, 0, buffer.Length);
		}

		/// <summary>
		/// Builds the body first, the num byte then newValue then oldValue, so its length is known
		/// before the 0xE3 token header is written. The second Reset starts the outer token over in
		/// the same scratch writer.
		/// </summary>
		public void WriteVarBytePair(byte num, byte[] oldValue, byte[] newValue)
		{
			TdsWriter.Reset();
			TdsWriter.Write1Byte(num);
			TdsWriter.WriteB_VARBYTE(newValue);
			TdsWriter.WriteB_VARBYTE(oldValue);
			byte[] buffer =  TdsWriter.GetBytes();

			TdsWriter.Reset();
			TdsWriter.Write1Byte((byte)0xE3);
			TdsWriter.Write2Bytes_LE(buffer.Length); //len
			TdsWriter.WriteBytes(buffer); //Data
			byte[] data = TdsWriter.GetBytes();
			WriteData(data, 0, data.Length);
		}
	}


	internal sealed class SocketWriterAdapter : MelmeTro.core.ISocketWriter
	{
		private readonly TdsSession session;

		public SocketWriterAdapter(TdsSession session)
		{
			this.session = session;
		}

		/// <summary>
		/// Bytes written while the session is closed are dropped without error.
		/// </summary>
		public void Write(byte[] buffer, int index, int num)
		{
			if(session.IsOpen())
				session.WriteWithBuffer(buffer, index, num, 1);
		}
	}

	internal sealed class TlsSocketWriter : MelmeTro.core.ISocketWriter
	{
		private MelmeTro.core.ExprEvalException.TlsState state = new MelmeTro.core.ExprEvalException.TlsState();

		public TlsSocketWriter(MelmeTro.core.ISrvTlsHandler h)
		{
			this.state.Handler = (MelmeTro.core.ISrvTlsHandler)h;
		}

		/// <summary>
		/// Passes the bytes to the TLS handler as plaintext; every write uses the handler set in
		/// the constructor.
		/// </summary>
		public void Write(byte[] buffer, int index, int num)
		{
			this.state.Handler.SetPlainData(buffer, index, num);
		}
	}
}
