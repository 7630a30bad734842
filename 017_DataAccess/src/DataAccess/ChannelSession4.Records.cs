namespace DataAccess
{
	/// <summary>
	/// The record layer members ChannelSession4 calls and did not declare, written as their
	/// twins in HandshakeSession (AppendPending, DecodeBytes, ReadMessage, CompactBuffer,
	/// ReleaseContext, HandleIncoming) and 015's TlsConnection have them, under ChannelSession4's
	/// names: the pending input is context.Buffer, the application data not yet taken
	/// context.Salt, its reader the Channel, TLS 1.3 IsReady, the keys in force session (whose
	/// WriteCipher reads what the peer sends, as CanEncryptRecords tells) and the keys being
	/// agreed context.Transform.
	/// </summary>
	internal sealed partial class ChannelSession4
	{
		/// <summary>
		/// Handles the received bytes record by record; an incomplete record waits in
		/// context.Buffer for the next bytes.
		/// </summary>
		private void ProcessOutput(BinaryBuffer input)
		{
			int offset = 0;
			BinaryBuffer record;
			while ((record = this.ExtractRecord(input, offset)) != null && record.GetLength() > 0)
			{
				offset += record.GetLength();
				this.ProcessMessage(record);
			}
		}

		/// <summary>
		/// The whole record at offset (a TLS record, or an SSL 2.0 hello with its two-byte length),
		/// or null when it is not all there yet.
		/// </summary>
		private BinaryBuffer ExtractRecord(BinaryBuffer input, int offset)
		{
			int available = input.GetLength() - offset;
			int length;
			if (available < 5)
			{
				length = -1;
			}
			else if (input.PeekByte(offset) >= 20 && input.PeekByte(offset) <= 23)
			{
				length = input.ReadInt16At(offset + 3) + 5;
			}
			else
			{
				length = (input.ReadInt16At(offset) & 32767) + 2;
			}
			if (length < 0 || available < length)
			{
				this.context.Buffer = available == 0 ? null : input.ReadTail(offset);
				return null;
			}
			return new BinaryBuffer(input.GetBuffer(), offset, length);
		}

		/// <summary>The bytes to the channel; returns how many it took.</summary>
		private int DeliverData(byte[] data, int offset, int count)
		{
			if (this.Channel != null)
			{
				return this.Channel.ReadBlock(data, offset, count);
			}
			return count;
		}

		/// <summary>The record decrypted and checked, with its plain length.</summary>
		private BinaryBuffer DecryptRecord(BinaryBuffer record)
		{
			PageHandle handle = this.session.WriteCipher;
			CacheEntry cipher = handle.Current;
			BinaryBuffer output = new BinaryBuffer();
			byte contentType = record.ReadByte();
			short version = record.ReadInt16();
			int length = record.ReadInt16();
			if (cipher.IsBlockMode())
			{
				int tagLength = cipher.GetPaddingLength();
				BinaryBuffer nonce = new BinaryBuffer();
				BinaryBuffer additionalData = new BinaryBuffer();
				byte[] encrypted;
				byte[] tag;
				if (this.IsReady)
				{
					if (length <= tagLength)
					{
						this.FailRecord(50);
					}
					nonce.WriteAll(this.ApplyXorMask(handle.GetFixedIV(), handle.NextSequenceNumber()));
					encrypted = record.ReadBytes(record.Remaining() - tagLength);
					tag = record.ReadBytes(tagLength);
					additionalData.WriteByte(contentType);
					additionalData.WriteInt16Value(version);
					additionalData.WriteInt16(length);
				}
				else
				{
					if (length < 8 + tagLength)
					{
						this.FailRecord(50);
					}
					long sequence = handle.NextSequenceNumber();
					byte[] explicitNonce = record.ReadBytes(8);
					int dataLength = length - 8 - tagLength;
					nonce.WriteAll(handle.GetFixedIV());
					nonce.WriteAll(explicitNonce);
					additionalData.WriteInt64(sequence);
					additionalData.WriteByte(contentType);
					additionalData.WriteInt16Value(version);
					additionalData.WriteInt16(dataLength);
					encrypted = record.ReadBytes(dataLength);
					tag = record.ReadBytes(tagLength);
				}
				byte[] plain = null;
				try
				{
					cipher.TransformBlocks(nonce.ToArray(), additionalData.ToArray(), tag);
					plain = cipher.DecryptData(encrypted);
				}
				catch (System.Exception)
				{
					this.FailRecord(20);
				}
				if (this.IsReady)
				{
					// The real content type is the last byte before the zero padding.
					int padding = 0;
					while (padding < plain.Length && plain[plain.Length - padding - 1] == 0)
					{
						padding++;
					}
					contentType = plain[plain.Length - padding - 1];
					plain = ByteConverter.SliceBytes(plain, 0, plain.Length - padding - 1);
				}
				output.WriteByte(contentType);
				output.WriteInt16Value(version);
				output.WriteInt16(plain.Length);
				output.WriteAll(plain);
			}
			else
			{
				output.WriteByte(contentType);
				output.WriteInt16Value(version);
				byte[] decrypted = cipher.DecryptData(record.ReadBytes(length));
				int total = decrypted.Length;
				bool stream = cipher.IsStreamMode();
				int padding = 0;
				int start = 0;
				if (!stream)
				{
					padding = decrypted[total - 1];
					if (padding >= total)
					{
						this.FailRecord(20);
					}
					if (this.session.IsAtLeastVersion770())
					{
						start = cipher.GetBlockSizeBytes();
					}
				}
				int macLength = cipher.GetHashLength();
				int end = total - macLength - (stream ? 0 : padding + 1);
				byte[] mac = this.TransformBlock(handle, decrypted, start, end - start, handle.NextSequenceNumber(), contentType);
				if (!stream && this.session.IsAtLeastVersion769())
				{
					for (int i = total - 2; i > total - 1 - padding; i--)
					{
						if (decrypted[i] != (byte)padding)
						{
							this.FailRecord(20);
						}
					}
				}
				for (int i = 0; i < macLength; i++)
				{
					if (decrypted[end + i] != mac[i])
					{
						this.FailRecord(20);
					}
				}
				output.WriteInt16(end - start);
				output.WriteRange(decrypted, start, end - start);
			}
			output.Rewind();
			return output;
		}

		/// <summary>
		/// Hands the application data to the channel; what it does not take (and what was left
		/// before) waits in context.Salt.
		/// </summary>
		private void ProcessApplicationData(BinaryBuffer record, int length)
		{
			if (this.Channel == null)
			{
				return;
			}
			int offset = record.GetPosition();
			byte[] data = record.GetBuffer();
			byte[] held = this.context.Salt;
			int delivered;
			if (held != null)
			{
				delivered = this.DeliverData(held, 0, held.Length);
				if (delivered < held.Length)
				{
					BinaryBuffer remaining = new BinaryBuffer(held.Length - delivered + length);
					remaining.WriteRange(held, delivered, held.Length - delivered);
					remaining.WriteRange(data, offset, length);
					this.context.Salt = remaining.ToArray();
					return;
				}
			}
			delivered = this.DeliverData(data, offset, length);
			this.context.Salt = delivered < length ? ByteConverter.SliceBytes(data, offset + delivered, length - delivered) : null;
		}

		/// <summary>
		/// The peer's change cipher spec: the keys being agreed take over the reading direction,
		/// which is put in force, and the state is copied.
		/// </summary>
		private void ProcessChangeCipherSpec()
		{
			if (this.session == null)
			{
				this.session = this.context.Transform;
			}
			else
			{
				this.session.WriteCipher = this.context.Transform.WriteCipher;
			}
			this.session.WriteCipher.Activate();
			this.session.CopyStateFrom(this.context.Transform);
			this.session.UpdateKeyKind();
		}

		/// <summary>
		/// An alert: a level byte and a description. A failure is reported, a warning only
		/// noted; a close notify is answered with one and ends the session (retry count 20).
		/// </summary>
		private void ProcessAlert(BinaryBuffer record)
		{
			byte level = record.ReadByte();
			byte description = record.ReadByte();
			string name = CipherTables.LookupName(description, this.IsReady);
			if (description != 0)
			{
				if (level == 2)
				{
					this.ReportException(new ProtocolException(286, name));
				}
				else
				{
					this.WriteLine(name);
				}
				return;
			}
			if (this.Channel != null && this.context.Salt != null)
			{
				this.DeliverData(this.context.Salt, 0, this.context.Salt.Length);
			}
			this.WriteLine(name);
			if (this.retryCount != 20)
			{
				try
				{
					this.SendIntPair(1, 0);
				}
				catch (ProtocolException)
				{
				}
			}
			this.retryCount = 20;
		}

		/// <summary>Alert (fatal) with the description, and the failure with its name.</summary>
		private void FailRecord(int description)
		{
			this.SendIntPair(2, description);
			throw new ProtocolException(286, CipherTables.LookupName(description, this.IsReady));
		}
	}
}
