/*
 * Builds and sends the session's outgoing records and reports its errors. WriteData splits
 * application data into chunks, and ProcessBuffer sends a finished message; both go through
 * WriteRecord. WriteRecord adds a type byte, a version and a 16-bit length, and passes the record
 * to WritePacket once the write cipher is ready. FlushBuffer then either appends the bytes to
 * context.Kind or writes them to the decoder. Records are only gathered between InitializeBuffer
 * and ReleaseBuffer. Error paths notify the decoder and any DataChannelBase listener, and
 * SetLastError records the error.
 */
using System;
using System.Security.Cryptography;

namespace DataAccess
{
	internal sealed partial class HandshakeSession : IStreamCodec
	{
		/// <summary>
		/// Uses CryptoHelpers.CreateHashNamed when FirstSegment, or else LastSegment, reports TLS
		/// 1.0 or later but neither SSL 3 nor TLS 1.2; otherwise it uses CreateHash. The cast
		/// throws if the transform is not a HashAlgorithm.
		/// </summary>
		private HashAlgorithm CreateHashAlgorithm(string name)
		{
			bool useNamed = context.FirstSegment != null
				&& context.FirstSegment.IsTls10OrLater()
				&& !context.FirstSegment.IsSsl3()
				&& !context.FirstSegment.IsTls12();
			if (!useNamed)
			{
				useNamed = context.LastSegment != null
					&& context.LastSegment.IsTls10OrLater()
					&& !context.LastSegment.IsSsl3()
					&& !context.LastSegment.IsTls12();
			}
			ICryptoTransform transform;
			if (useNamed)
			{
				transform = CryptoHelpers.CreateHashNamed(name);
			}
			else
			{
				transform = CryptoHelpers.CreateHash(name);
			}
			return (HashAlgorithm)transform;
		}

		/// <summary>
		/// Each target is skipped when it is null, and sslEvents is told only when it is a
		/// DataChannelBase.
		/// </summary>
		private void RaiseError(int code, string message)
		{
			if (decoder != null)
			{
				decoder.AttachCodec(new AppException(code, message));
			}
			if (sslEvents != null)
			{
				var channel = sslEvents as DataChannelBase;
				if (channel != null)
				{
					channel.FireError(code, message);
				}
			}
		}

		/// <summary>
		/// Any exception that is not an AppException is wrapped first. The code comes from the
		/// wrapper, but the message passed to FireError is always the original exception's.
		/// </summary>
		private void HandleException(Exception exception)
		{
			AppException error;
			if (exception is AppException)
			{
				error = (AppException)exception;
			}
			else
			{
				error = new AppException(exception);
			}
			if (decoder != null)
			{
				decoder.AttachCodec(error);
			}
			if (sslEvents != null)
			{
				var channel = sslEvents as DataChannelBase;
				if (channel != null)
				{
					channel.FireError(error.GetCode(), exception.Message);
				}
			}
			// SetLastError is skipped while context.Width is 10.
			if (context.Width != 10)
			{
				this.SetLastError(error);
			}
		}

		private void FireStatus(string message)
		{
			if (sslEvents != null)
			{
				sslEvents.FireSSLStatus(message);
			}
		}

		/// <summary>
		/// With no listener, the result is true only for StatusCodeZero. With a listener, the
		/// one-element array starts at that value, and the handler may change it to override the
		/// decision.
		/// </summary>
		private bool AuthenticateServer(byte[] certificate, ConnectionDescriptor descriptor, uint status, string statusText)
		{
			if (sslEvents == null)
			{
				return status == CipherTables.StatusCodeZero;
			}
			bool[] accept = new bool[]
			{
				status == CipherTables.StatusCodeZero,
			};
			if (status != CipherTables.StatusCodeZero)
			{
				// For a nonzero status, the text is prefixed with a label and the status number.
				statusText = string.Concat(MelmeTro.Formatters.toitalic.Ⴃ(991545752, '\u000B', 2), StringDecoder.IntToLabel((int)status), ResponseParser.DecodeStringFromTable(0, 851957578, 'C'), statusText);
			}
			sslEvents.FireSSLServerAuthentication(certificate, descriptor.GetSubjectName(), descriptor.GetIssuerName(), statusText, accept);
			return accept[0];
		}

		/// <summary>
		/// LastError is set only when sslEvents is a ProtocolSession2, but the decoder is reset in
		/// either case.
		/// </summary>
		private void SetLastError(AppException error)
		{
			if (sslEvents is ProtocolSession2)
			{
				LastError = error;
				((ProtocolSession2)sslEvents).ConnectSocket(error);
			}
			if (decoder != null)
			{
				decoder.ResetCodec();
			}
		}

		private void ResetSink()
		{
			if (sslEvents != null && decoder != null)
			{
				decoder.FinishCodec();
			}
		}

		private void InitializeBuffer()
		{
			context.Kind = new ByteBuffer3(16384);
		}

		private void ReleaseBuffer()
		{
			ByteBuffer3 buffer = context.Kind;
			// Kind is cleared before flushing, so the gathered bytes go to the decoder rather than
			// being appended back into the same buffer.
			context.Kind = null;
			FlushBuffer(buffer);
		}

		private void WriteData(byte[] data, int offset, int count, int mode)
		{
			int remaining = count;
			// The do-while runs once even when count is zero, which sends one empty record.
			do
			{
				int chunk = TableBuilder.ComputeSlot(16384, remaining, 392, 'ǩ');
				// Waits while the handshake runs (IsTransferComplete true until Width is 10 or 20),
				// calling ResetSink on each pass, as WriteStreamBlock does.
				while (this.IsTransferComplete())
				{
					this.ResetSink();
				}
				WriteRecord(23, context.FirstSegment.ProtocolVersion, data, offset, chunk);
				// With mode 2 the chunk's bytes also go to the decoder; with mode 3 the decoder is
				// given null.
				if (mode == 2 && decoder != null)
				{
					decoder.WriteCodecBytes(StringDecoder.SliceBytes(data, offset, chunk));
				}
				if (mode == 3 && decoder != null)
				{
					decoder.WriteCodecBytes(null);
				}
				offset += chunk;
				remaining -= chunk;
			}
			while (remaining > 0);
		}

		private void SendPacket(byte type, short version, ByteBuffer3 packet)
		{
			WriteRecord(type, version, packet.GetBuffer(), 0, packet.GetLength());
		}

		private void WriteRecord(byte type, short version, byte[] data, int offset, int count)
		{
			// When isCompressed is set, 771 replaces whatever version the caller passed.
			if (isCompressed)
			{
				version = 771;
			}
			ByteBuffer3 record = CreateHeader(type, version);
			record.WriteInt16(count);
			record.WriteRange(data, offset, count);
			if (context.FirstSegment != null && context.FirstSegment.IsWriteCipherReady())
			{
				// The record is rewound so that WritePacket reads it from its start.
				record.Rewind();
				this.WritePacket(record);
			}
			FlushBuffer(record);
			// While closing, each record is also handed to ProcessPair.
			if (closing)
			{
				ProcessPair(record, null, true);
			}
		}

		private ByteBuffer3 CreateHeader(byte type, short version)
		{
			ByteBuffer3 header = new ByteBuffer3();
			header.WriteByte(type);
			header.WriteShort(version);
			return header;
		}

		/// <summary>
		/// Adds the bytes to the records being collected (context.Kind) while a flight is gathered,
		/// which ReleaseBuffer then sends at once; else sends them to the decoder.
		/// </summary>
		private void FlushBuffer(ByteBuffer3 buffer)
		{
			byte[] data = buffer.GetBuffer();
			int length = buffer.GetLength();
			if (context.Kind != null)
			{
				context.Kind.WriteRange(data, 0, length);
			}
			else if (decoder != null)
			{
				decoder.WriteCodec(data, 0, length, 1, length);
			}
		}

		private void ProcessBuffer(ByteBuffer3 message)
		{
			this.AdjustRecordLength(message);
			// The message enters outputBuffer only after its length is fixed, so the stored copy
			// matches the bytes sent.
			outputBuffer.WriteBytes(message.GetBuffer());
			SendPacket(22, context.LastSegment.ProtocolVersion, message);
		}

		/// <summary>
		/// A handshake message of the given type with its 24-bit length left zero until
		/// AdjustRecordLength fills it in (ChannelSession4.CreateTokenBuffer is its twin).
		/// </summary>
		private ByteBuffer3 CreateFrame(byte type)
		{
			ByteBuffer3 frame = new ByteBuffer3();
			frame.WriteByte(type);
			frame.WriteInt24(0);
			return frame;
		}

		private void AdjustRecordLength(ByteBuffer3 message)
		{
			int length;
			// The 4 header bytes, one for the type and three for the length, are excluded. For
			// example, a 14-byte message stores 10 at offset 1.
			length = message.GetLength() - 4;
			message.WriteInt24At(1, length);
		}

		private void ThrowProtocolError(int alert, string message)
		{
			// The alert goes out before the throw, so the peer receives it even though the
			// caller's flow stops here.
			this.WriteAlert(2, alert);
			throw new AppException(message);
		}
	}
}
