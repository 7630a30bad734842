using System;
using System.Security.Cryptography;

namespace DataAccess
{
	/// <summary>
	/// Login message of the secure channel: message type, an 8-byte cookie, a key mode, then one or
	/// two encrypted blocks. Modes 1-3 use RSA with one block; mode 16 uses a KeyAlgorithmBase with
	/// two blocks.
	/// </summary>
	internal sealed class SecureChannel2 : Envelope2
	{
		public SecureChannel2()
		{
			this.cookie = new ByteBuffer6();
			this.Staging = new ByteBuffer6();
			object obj = new ByteBuffer6();
			this.slot.Anchor = (ByteBuffer6)obj;
			object obj2 = new ByteBuffer6();
			this.slot.Target = obj2 as ByteBuffer6;
			// Message type 3 is the only type OnStart accepts, so a default instance already reads
			// back as valid.
			base.SetMode(1);
			this.messageType = 3;
			this.slot.Offset = 1;
			this.slot.Flag = 3;
		}

		public int Reset()
		{
			base.Process();
			return this.messageType;
		}

		public byte[] GetQuoteString()
		{
			base.Process();
			return (byte[])this.cookie.GetBytes();
		}

		public void WritePrimaryBytes(byte[] data, int length)
		{
			// Setters skip BeginRead when the content is unchanged, so rewriting the same cookie
			// does not mark the message for re-encoding.
			if (!this.cookie.ContentEquals(data, length))
			{
				this.cookie.Append(data, length);
				base.BeginRead();
			}
		}

		public int IsMarked()
		{
			base.Process();
			return this.slot.Offset;
		}

		public void SetCounter(int value)
		{
			if (this.slot.Offset != value)
			{
				this.slot.Offset = value;
				base.BeginRead();
			}
		}

		public byte[] GetHeaderSeparator()
		{
			base.Process();
			return this.Staging.GetBytes() as byte[];
		}

		public int GetMode()
		{
			base.Process();
			return this.Staging.GetLength();
		}

		public void WriteSecondaryBytes(byte[] data, int length)
		{
			this.Staging.Append(data, length);
			base.BeginRead();
		}

		public byte[] GetCrLf()
		{
			base.Process();
			return this.slot.Anchor.GetBytes() as byte[];
		}

		public int GetOsMajorVersion()
		{
			base.Process();
			return this.slot.Anchor.GetLength();
		}

		public void WriteAnchorBytes(byte[] data, int length)
		{
			this.slot.Anchor.Append(data, length);
			base.BeginRead();
		}

		/// <summary>
		/// Returns the selector byte, which is also the first byte of the plaintext challenge built
		/// by ImportRsaKey.
		/// </summary>
		public byte BeginRead()
		{
			return this.slot.Flag;
		}

		public void SetSelector(byte value)
		{
			if (this.slot.Flag != value)
			{
				this.slot.Flag = value;
				base.BeginRead();
			}
		}

		public byte[] Process()
		{
			return this.slot.Target.GetBytes() as byte[];
		}

		public int BeginWrite()
		{
			return this.slot.Target.GetLength();
		}

		public void WriteTertiaryBytes(byte[] data, int length)
		{
			if (!this.slot.Target.ContentEquals(data, length))
			{
				this.slot.Target.Append(data, length);
				base.BeginRead();
			}
		}

		/// <summary>
		/// Decrypts the challenge into Target. The mode must be 1, 2, 3 or 16, and key must be
		/// KeyMaterial for mode 16 or RSAParameters for modes 1-3; anything else throws 508.
		/// </summary>
		public void HandleAsymmetricKey(object key)
		{
			ByteBuffer6 buffer = new ByteBuffer6();
			if (this.IsMarked() == 16)
			{
				// Mode 16 is refused with 109 whenever CryptoHelpers2.IsEnabled() returns true.
				if (CryptoHelpers2.IsEnabled())
				{
					throw new AppException(109, MelmeTro.Formatters.toitalic.DecodeString(991506767, '\u0007', 2));
				}
				if (!(key is KeyMaterial))
				{
					throw new AppException(508, nsoftware.IPWorks.ECertMgr.DecodeString(7, 6, 675239333));
				}
				KeyAlgorithmBase keyAlgorithm = (KeyAlgorithmBase)(object)CryptoHelpers.CreateAsymmetric(TDS.Core.TDS_Token.DecodeCachedString(typeof(execmodel.SynthesizedQuery), 2, 1094148985));
				keyAlgorithm.WriteKeyBlock((KeyMaterial)key);
				byte[][] blocks = new byte[2][];
				blocks[0] = this.GetHeaderSeparator();
				blocks[1] = this.GetCrLf();
				buffer.AppendBytes(keyAlgorithm.JoinBlocks(blocks));
			}
			else if (this.IsMarked() == 1 || this.IsMarked() == 2 || this.IsMarked() == 3)
			{
				if (!(key is RSAParameters))
				{
					throw new AppException(508, nsoftware.IPWorks.ECertMgr.DecodeString(15, 3, 675239328));
				}
				RSA rsa = (RSA)CryptoHelpers.CreateAsymmetric(nsoftware.IPWorks.ECertMgr.DecodeString(11, 5, 675227300));
				EvdeFen.Functions.TAN.ImportKey<RSA>(rsa, (RSAParameters)key, 190, 220);
				if (rsa is RSACryptoServiceProvider)
				{
					buffer.AppendBytes(StringResolver.DecryptRsa<RSACryptoServiceProvider>((RSACryptoServiceProvider)rsa, this.GetHeaderSeparator(), false, 86, 'q'));
				}
				else
				{
					buffer.AppendBytes(KeyDecryptor.DecryptKey<RSA>(rsa, this.GetHeaderSeparator(), 62, 1));
				}
			}
			else
			{
				throw new AppException(508, ReturnValueCommand.DecodeTableEntry(1079313583, 27, 4, 11L));
			}
			// Plaintext layout is selector(1) + data + checksum(2), so under 3 bytes there is not
			// even an empty data section.
			if (buffer.GetLength() < 3)
			{
				throw new AppException(508, ResponseParser.DecodeStringFromTable(2, 851906252, 'Ü'));
			}
			// The selector is stored before the checksum is verified, so it stays changed even
			// when the check below throws.
			this.slot.Flag = buffer.GetBytes()[0];
			ByteBuffer6 checksum = new ByteBuffer6();
			ByteBuffer6 data = new ByteBuffer6();
			ByteBuffer6 computed = new ByteBuffer6();
			// Example: a 10-byte plaintext gives checksum bytes 8-9 and data bytes 1-8, which is
			// length 10 - 3 = 7.
			checksum.Append(buffer.GetBytesFrom(buffer.GetLength() - 2), 2);
			data.Append(buffer.GetBytesFrom(1), buffer.GetLength() - 3);
			CryptoHelpers2.WriteRollingChecksum(data.GetBytes(), data.GetLength(), computed);
			if (!computed.ContentEquals(checksum.GetBytes(), checksum.GetLength()))
			{
				throw new AppException(130, StringResolver.DecodeString(11L, null, 994114205, 3));
			}
			// Target is only replaced after the checksum matches, so a failed decrypt leaves the
			// previous data in place.
			this.slot.Target.Assign(data);
		}

		/// <summary>
		/// Inverse of HandleAsymmetricKey: builds selector + Target + rolling checksum, then
		/// encrypts it into Staging (and Anchor for mode 16).
		/// </summary>
		public void ImportRsaKey(object key)
		{
			ByteBuffer6 plain = new ByteBuffer6();
			plain.AppendByte(this.BeginRead());
			plain.Append(this.slot.Target.GetBytes(), this.slot.Target.GetLength());
			// The checksum covers only the Target bytes, not the selector, which matches the range
			// verified on decrypt.
			CryptoHelpers2.WriteRollingChecksum(this.slot.Target.GetBytes(), this.slot.Target.GetLength(), plain);
			if (this.IsMarked() == 16)
			{
				if (CryptoHelpers2.IsEnabled())
				{
					throw new AppException(109, MelmeTro.Formatters.toitalic.DecodeString(991506764, '\u0017', 1));
				}
				if (!(key is KeyMaterial))
				{
					throw new AppException(508, nsoftware.IPWorks.ECertMgr.DecodeString(13, 8, 675239339));
				}
				KeyAlgorithmBase keyAlgorithm = (KeyAlgorithmBase)(object)CryptoHelpers.CreateAsymmetric(TDS.Core.TDS_Token.DecodeCachedString(typeof(Community.CsharpSqlite.Sqlite3.LimitVal), 3, 1094148984));
				keyAlgorithm.WriteKeyBlock((KeyMaterial)key);
				byte[][] blocks = keyAlgorithm.SplitBlocks(plain.GetBytes());
				this.WriteSecondaryBytes(blocks[0], blocks[0].Length);
				this.WriteAnchorBytes(blocks[1], blocks[1].Length);
				// Mode 16 writes the second block to Anchor; the RSA path below clears Anchor so
				// no stale block from an earlier mode is serialized.
				return;
			}
			if (this.IsMarked() != 1 && this.IsMarked() != 2 && this.IsMarked() != 3)
			{
				throw new AppException(508, ReturnValueCommand.DecodeTableEntry(1079313582, 21, 5, 10L));
			}
			if (!(key is RSAParameters))
			{
				throw new AppException(508, nsoftware.IPWorks.ECertMgr.DecodeString(9, 3, 675239328));
			}
			RSA rsa = (RSA)CryptoHelpers.CreateAsymmetric(nsoftware.IPWorks.ECertMgr.DecodeString(4, 1, 675227296));
			EvdeFen.Functions.TAN.ImportKey<RSA>(rsa, (RSAParameters)key, 257, 355);
			ByteBuffer6 encrypted = new ByteBuffer6();
			if (rsa is RSACryptoServiceProvider)
			{
				encrypted.AppendBytes(MelmeTro.Formatters.quotename.RsaEncrypt<RSACryptoServiceProvider>((RSACryptoServiceProvider)rsa, plain.GetBytes(), false, 833, 837));
			}
			else
			{
				encrypted.AppendBytes(nsoftware.IPWorks.DefaultENetCodeEvents.EncryptData<RSA>(rsa, plain.GetBytes(), 'ɟ', 639));
			}
			this.WriteSecondaryBytes(encrypted.GetBytes(), encrypted.GetLength());
			this.WriteAnchorBytes(TextFormatSettings.EmptyBytes, 0);
		}

		/// <summary>
		/// Field order here must match OnStart: type, cookie, mode, then the block(s).
		/// </summary>
		protected internal override void OnBufferReady(ByteBuffer6 output)
		{
			Envelope2.WriteInt(output, this.messageType, 1);
			Envelope2.WriteBytesChecked(output, this.cookie.GetBytes(), this.cookie.GetLength());
			Envelope2.WriteInt(output, this.slot.Offset, 1);
			// An empty Staging means the challenge was never encrypted; this is checked before the
			// mode, so even an unknown mode fails with 113 first.
			if (!(this.Staging.GetLength() > 0))
			{
				throw new AppException(113, CryptoHelpers2.LookupTypeName(113));
			}
			if (this.slot.Offset == 1 || this.slot.Offset == 2 || this.slot.Offset == 3)
			{
				Envelope2.WritePaddedBits(output, this.Staging.GetBytes(), this.Staging.GetLength());
			}
			else if (this.slot.Offset == 16)
			{
				Envelope2.WritePaddedBits(output, this.Staging.GetBytes(), this.Staging.GetLength());
				Envelope2.WritePaddedBits(output, this.slot.Anchor.GetBytes(), this.slot.Anchor.GetLength());
			}
			else
			{
				ByteBuffer6 message = new ByteBuffer6();
				message.SetText(MelmeTro.core.ConnectionOption.DecodeString(1, 1116077100, 7));
				message.AppendText(CryptoHelpers2.LookupCharName(this.slot.Offset));
				throw new AppException(109, message.GetText());
			}
		}

		/// <summary>
		/// Reads the wire form written by OnBufferReady. Any message type other than 3 throws 108
		/// before the other fields are touched.
		/// </summary>
		protected internal override void OnStart()
		{
			this.messageType = this.ReadValue(1);
			if (this.messageType != 3)
			{
				throw new AppException(108, TDS.Core.TDS_Token.DecodeCachedString(typeof(EvdeFen.Functions.YEAR), 8, 1094148985));
			}
			this.cookie.Clear();
			this.CopyEightBytes(this.cookie);
			this.slot.Offset = this.ReadValue(1);
			// Both blocks are cleared before reading, so for an unknown mode they stay empty
			// instead of keeping old data; in that case OnStart does not throw.
			this.Staging.Clear();
			this.slot.Anchor.Clear();
			if (this.slot.Offset == 1 || this.slot.Offset == 2 || this.slot.Offset == 3)
			{
				this.WriteTo(this.Staging);
			}
			else if (this.slot.Offset == 16)
			{
				this.WriteTo(this.Staging);
				this.WriteTo(this.slot.Anchor);
			}
		}

		public override string ToString()
		{
			// The base call appends the common header to Output; only its side effect is needed
			// here.
			base.ToString();
			this.Output.AppendText(ResponseParser.DecodeStringFromTable(5, 851906398, 'å'));
			this.Output.AppendInt(this.Reset());
			this.Output.AppendText(ResponseParser.DecodeStringAlternate(8, 333563946, 'x'));
			CryptoHelpers2.WriteEncodedBlock(this.GetQuoteString(), 8, this.Output);
			this.Output.AppendText(ResponseParser.DecodeStringFromTable(3, 851906300, 'q'));
			this.Output.AppendText(CryptoHelpers2.LookupCharName(this.IsMarked()));
			this.Output.AppendText(DaemonDataSourceFactory.ResolveName('å', 0, 1485160143, typeof(Community.CsharpSqlite.Sqlite3.dxDlClose)));
			this.Output.AppendText(CryptoHelpers2.LookupMnemonic(this.BeginRead()));
			// Mode 16 also prints the Anchor block; unknown modes print no block section.
			if (this.IsMarked() == 1 || this.IsMarked() == 2 || this.IsMarked() == 3)
			{
				this.Output.AppendText(nsoftware.IPWorks.ECertMgr.DecodeString(5, 3, 675239008));
				CryptoHelpers2.WriteEncodedBlock(this.GetHeaderSeparator(), this.GetMode(), this.Output);
				this.Output.AppendText(MelmeTro.core.ConnectionOption.DecodeString(11, 1116077535, 0));
			}
			else if (this.IsMarked() == 16)
			{
				this.Output.AppendText(nsoftware.IPWorks.ECertMgr.DecodeString(6, 7, 675239012));
				CryptoHelpers2.WriteEncodedBlock(this.GetHeaderSeparator(), this.GetMode(), this.Output);
				this.Output.AppendText(MelmeTro.core.ConnectionOption.DecodeString(13, 1116077480, 5));
				CryptoHelpers2.WriteEncodedBlock(this.GetCrLf(), this.GetOsMajorVersion(), this.Output);
				this.Output.AppendText(MelmeTro.core.ConnectionOption.DecodeString(11, 1116077535, 0));
			}
			return (string)this.Output.GetText();
		}

		static SecureChannel2()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		private int messageType;

		private ByteBuffer6 cookie;

		private prirolor.Version.Slot slot;
	}
}
