namespace DataAccess
{
	/// <summary>
	/// The record layer members HandshakeSession calls and did not declare, written as 015's
	/// TlsConnection has them (ProcessRecords, ExtractRecord, DecryptRecord, SendEncryptedRecord,
	/// HandleApplicationData, DeliverAppData) under HandshakeSession's names: the pending input is
	/// sessionKey, the application data not yet taken is buffer, the reader of the data is the
	/// decoder, TLS 1.3 is isCompressed, and the keys are FirstSegment's HashTransforms.
	/// </summary>
	internal sealed partial class HandshakeSession : IStreamCodec
	{
		/// <summary>
		/// Handles the received bytes record by record; an incomplete record waits in sessionKey
		/// for the next bytes.
		/// </summary>
		private void AppendPending(ByteBuffer3 input)
		{
			int offset = 0;
			ByteBuffer3 record;
			while ((record = this.ExtractRecord(input, offset)) != null && record.GetLength() > 0)
			{
				offset += record.GetLength();
				this.ProcessRecord(record);
			}
		}

		/// <summary>
		/// The whole record at offset (a TLS record, or an SSL 2.0 hello with its two-byte length),
		/// or null when it is not all there yet.
		/// </summary>
		private ByteBuffer3 ExtractRecord(ByteBuffer3 input, int offset)
		{
			int available = input.GetLength() - offset;
			int length;
			if (available < 5)
			{
				length = -1;
			}
			else if (input.GetByte(offset) >= 20 && input.GetByte(offset) <= 23)
			{
				length = input.ReadInt16At(offset + 3) + 5;
			}
			else
			{
				length = (input.ReadInt16At(offset) & 32767) + 2;
			}
			if (length < 0 || available < length)
			{
				this.sessionKey = available == 0 ? null : input.GetTail(offset);
				return null;
			}
			return new ByteBuffer3(input.GetBuffer(), offset, length);
		}

		/// <summary>The record decrypted and checked, with its plain length.</summary>
		private ByteBuffer3 ReadMessage(ByteBuffer3 record)
		{
			HashTransform transform = this.context.FirstSegment.ReadCipher;
			CryptoContext2 cipher = transform.Inner;
			ByteBuffer3 output = new ByteBuffer3();
			byte contentType = record.ReadByte();
			short version = record.ReadInt16();
			int length = record.ReadInt16();
			if (cipher.IsEncryptorReady())
			{
				int tagLength = cipher.GetIvLength();
				ByteBuffer3 nonce = new ByteBuffer3();
				ByteBuffer3 additionalData = new ByteBuffer3();
				byte[] encrypted;
				byte[] tag;
				if (this.isCompressed)
				{
					if (length <= tagLength)
					{
						this.FailRecord(50);
					}
					nonce.WriteBytes(this.XorWithValue(transform.GetFixedIV(), transform.NextSequenceNumber()));
					encrypted = record.ReadByteArray(record.GetRemaining() - tagLength);
					tag = record.ReadByteArray(tagLength);
					additionalData.WriteByte(contentType);
					additionalData.WriteShort(version);
					additionalData.WriteInt16(length);
				}
				else
				{
					if (length < 8 + tagLength)
					{
						this.FailRecord(50);
					}
					long sequence = transform.NextSequenceNumber();
					byte[] explicitNonce = record.ReadByteArray(8);
					int dataLength = length - 8 - tagLength;
					nonce.WriteBytes(cipher.GetSalt());
					nonce.WriteBytes(explicitNonce);
					additionalData.WriteInt64(sequence);
					additionalData.WriteByte(contentType);
					additionalData.WriteShort(version);
					additionalData.WriteInt16(dataLength);
					encrypted = record.ReadByteArray(dataLength);
					tag = record.ReadByteArray(tagLength);
				}
				byte[] plain = null;
				try
				{
					cipher.EncryptBlocks(nonce.ToArray(), additionalData.ToArray(), tag);
					plain = cipher.DecryptFinal(encrypted);
				}
				catch (System.Exception)
				{
					this.FailRecord(20);
				}
				if (this.isCompressed)
				{
					// The real content type is the last byte before the zero padding.
					int padding = 0;
					while (padding < plain.Length && plain[plain.Length - padding - 1] == 0)
					{
						padding++;
					}
					contentType = plain[plain.Length - padding - 1];
					plain = StringDecoder.SliceBytes(plain, 0, plain.Length - padding - 1);
				}
				output.WriteByte(contentType);
				output.WriteShort(version);
				output.WriteInt16(plain.Length);
				output.WriteBytes(plain);
			}
			else
			{
				output.WriteByte(contentType);
				output.WriteShort(version);
				byte[] decrypted = cipher.DecryptFinal(record.ReadByteArray(length));
				int total = decrypted.Length;
				bool stream = cipher.IsSymmetricAlgorithm();
				int padding = 0;
				int start = 0;
				if (!stream)
				{
					padding = decrypted[total - 1];
					if (padding >= total)
					{
						this.FailRecord(20);
					}
					if (this.context.FirstSegment.IsTls11OrLater())
					{
						start = cipher.GetKeySize();
					}
				}
				int macLength = cipher.GetHashSize();
				int end = total - macLength - (stream ? 0 : padding + 1);
				byte[] mac = this.TransformBlock(transform, decrypted, start, end - start, transform.NextSequenceNumber(), contentType);
				if (!stream && this.context.FirstSegment.IsTls10OrLater())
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
		/// Encrypts the plain record in place (type, version, length, body), so the caller sends
		/// the encrypted one.
		/// </summary>
		private void WritePacket(ByteBuffer3 record)
		{
			HashTransform transform = this.context.FirstSegment.WriteCipher;
			CryptoContext2 cipher = transform.Inner;
			byte contentType = record.ReadByte();
			byte innerType = contentType;
			short version = record.ReadInt16();
			if (this.isCompressed)
			{
				contentType = 23;
			}
			int length = record.ReadInt16();
			byte[] payload = record.ReadByteArray(length);
			if (this.isCompressed)
			{
				// The real content type travels inside the encrypted body.
				byte[] inner = new byte[payload.Length + 1];
				System.Buffer.BlockCopy(payload, 0, inner, 0, payload.Length);
				inner[payload.Length] = innerType;
				payload = inner;
			}
			ByteBuffer3 output = this.CreateHeader(contentType, version);
			if (cipher.IsEncryptorReady())
			{
				ByteBuffer3 nonce = new ByteBuffer3();
				ByteBuffer3 additionalData = new ByteBuffer3();
				long sequence = transform.NextSequenceNumber();
				if (this.isCompressed)
				{
					nonce.WriteBytes(this.XorWithValue(transform.GetFixedIV(), sequence));
					additionalData.WriteByte(contentType);
					additionalData.WriteShort(version);
					additionalData.WriteInt16(payload.Length + cipher.GetIvLength());
				}
				else
				{
					nonce.WriteBytes(cipher.GetSalt());
					nonce.WriteInt64(sequence);
					additionalData.WriteInt64(sequence);
					additionalData.WriteByte(contentType);
					additionalData.WriteShort(version);
					additionalData.WriteInt16(length);
				}
				cipher.EncryptBlocks(nonce.ToArray(), additionalData.ToArray(), null);
				byte[] encrypted = cipher.DecryptBlocks(payload);
				if (this.isCompressed)
				{
					output.WriteInt16(encrypted.Length);
				}
				else
				{
					output.WriteInt16(8 + encrypted.Length);
					output.WriteInt64(sequence);
				}
				output.WriteBytes(encrypted);
			}
			else
			{
				ByteBuffer3 plain = new ByteBuffer3();
				bool stream = cipher.IsSymmetricAlgorithm();
				int blockSize = cipher.GetKeySize();
				if (!stream && this.context.FirstSegment.IsTls11OrLater())
				{
					plain.WriteBytes(CryptoHelper.CreateRandomBytes(blockSize));
				}
				plain.WriteBytes(payload);
				this.TransformAndWrite(payload, plain, transform.NextSequenceNumber(), contentType);
				if (!stream)
				{
					int padding = blockSize - (plain.GetLength() + 1) % blockSize;
					if (padding == blockSize)
					{
						padding = 0;
					}
					for (int i = 0; i <= padding; i++)
					{
						plain.WriteInt8(padding);
					}
				}
				byte[] encrypted = cipher.DecryptBlocks(plain.ToArray());
				output.WriteInt16(encrypted.Length);
				output.WriteBytes(encrypted);
			}
			record.Assign(output.ToArray());
			record.Rewind();
		}

		/// <summary>
		/// Hands the application data to the decoder; what it does not take (and what was left
		/// before) waits in buffer.
		/// </summary>
		private void CompactBuffer(ByteBuffer3 record, int length)
		{
			if (this.decoder == null)
			{
				return;
			}
			int offset = record.GetPosition();
			byte[] data = record.GetBuffer();
			int delivered;
			if (this.buffer != null)
			{
				delivered = this.DecodeBytes(this.buffer, 0, this.buffer.Length);
				if (delivered < this.buffer.Length)
				{
					ByteBuffer3 remaining = new ByteBuffer3(this.buffer.Length - delivered + length);
					remaining.WriteRange(this.buffer, delivered, this.buffer.Length - delivered);
					remaining.WriteRange(data, offset, length);
					this.buffer = remaining.ToArray();
					return;
				}
			}
			delivered = this.DecodeBytes(data, offset, length);
			this.buffer = delivered < length ? StringDecoder.SliceBytes(data, offset + delivered, length - delivered) : null;
		}

		/// <summary>The bytes to the decoder; returns how many it took.</summary>
		private int DecodeBytes(byte[] data, int offset, int count)
		{
			if (this.decoder != null)
			{
				return this.decoder.ReadCodec(data, offset, count);
			}
			return count;
		}

		/// <summary>
		/// The TLS 1.3 handshake keys once the server hello is written (015's
		/// DeriveTls13HandshakeKeys; ChannelSession4's key schedule has the same steps): the
		/// handshake secret from the key share, the two handshake traffic secrets over the
		/// transcript, their keys and IVs (with WriteHandshake's labels and lengths), the finished
		/// keys, and the master secret WriteHandshake takes the application keys from. The keys are
		/// put in force at once, in the segment the records go through.
		/// </summary>
		private void ProcessHandshake()
		{
			TlsSessionState state = this.context.LastSegment;
			state.UpdateSecurityLevel();
			CryptoContext2 suite = state.SelectCipherKey(false);
			int hash = suite.GetKeyBits();
			byte[] zeros = new byte[suite.GetHashSize()];
			byte[] emptyHash = state.ComputeFinishedHash(DataChannelBase.EmptyBytes);
			byte[] earlySecret = CryptoContext2.ComputeHmac(hash, zeros, zeros);
			byte[] derived = CryptoContext2.DeriveKey(hash, earlySecret, ResourceTables.BlockTableG, emptyHash, CipherTables.ChainTableE);
			byte[] handshakeSecret = CryptoContext2.ComputeHmac(hash, derived, state.KeyExchange.GetOutputBytes());
			byte[] transcriptHash = state.ComputeFinishedHash(this.GetBufferedBytes());
			byte[] clientSecret = CryptoContext2.DeriveKey(hash, handshakeSecret, ResourceTables.BlockTableC, transcriptHash, CipherTables.ChainTableE);
			byte[] serverSecret = CryptoContext2.DeriveKey(hash, handshakeSecret, ResourceTables.BlockTableD, transcriptHash, CipherTables.ChainTableE);
			state.FirstTrafficIv = CryptoContext2.ComputeDerivedKey(hash, clientSecret, StringDecoder.EncodeDefault(DaemonDataSourceFactory.ResolveName('\u0007', 0, 1485134844, typeof(PseudoColumnModifier))), DataChannelBase.EmptyBytes, suite.GetBlockSize(), CipherTables.ChainTableE);
			state.FirstTrafficKey = CryptoContext2.ComputeDerivedKey(hash, clientSecret, StringDecoder.EncodeDefault(ResponseParser.DecodeStringAlternate(6, 333551373, 'j')), DataChannelBase.EmptyBytes, suite.GetKeySize(), CipherTables.ChainTableE);
			state.SecondTrafficKey = CryptoContext2.ComputeDerivedKey(hash, serverSecret, StringDecoder.EncodeDefault(ResponseParser.DecodeStringAlternate(1, 333551370, '\u0088')), DataChannelBase.EmptyBytes, suite.GetKeySize(), CipherTables.ChainTableE);
			state.SecondTrafficIv = CryptoContext2.ComputeDerivedKey(hash, serverSecret, StringDecoder.EncodeDefault(DaemonDataSourceFactory.ResolveName('ê', 3, 1485134847, typeof(KeyAlgorithmBase))), DataChannelBase.EmptyBytes, suite.GetBlockSize(), CipherTables.ChainTableE);
			byte[] clientFinishedKey = CryptoContext2.ComputeDerivedKey(hash, clientSecret, ResourceTables.HeaderTableJ, DataChannelBase.EmptyBytes, suite.GetHashSize(), CipherTables.ChainTableE);
			byte[] serverFinishedKey = CryptoContext2.ComputeDerivedKey(hash, serverSecret, ResourceTables.HeaderTableJ, DataChannelBase.EmptyBytes, suite.GetHashSize(), CipherTables.ChainTableE);
			state.WriteKeyMaterial = CryptoContext2.ComputeHmac(hash, CryptoContext2.DeriveKey(hash, handshakeSecret, ResourceTables.BlockTableG, emptyHash, CipherTables.ChainTableE), zeros);
			this.ResetCipherStates(state);
			state.SwapCipherKeys(clientFinishedKey, serverFinishedKey);
			if (this.context.FirstSegment == null || this.context.FirstSegment == state)
			{
				this.context.FirstSegment = state;
				return;
			}
			this.context.FirstSegment.CopyFrom(state);
			this.context.FirstSegment.ReadCipher = state.ReadCipher;
			this.context.FirstSegment.WriteCipher = state.WriteCipher;
		}

		/// <summary>Alert (fatal) with the description, and the failure with its name.</summary>
		private void FailRecord(int description)
		{
			this.WriteAlert(2, description);
			throw new AppException(286, CipherTables.LookupName(description, this.isCompressed));
		}
	}
}
