/*
 * Models a payload record that holds a count, a one-byte flags value, a hashed header and a raw
 * byte payload, all in one ConnectionSlot. OnBufferReady writes these fields in order, and OnStart
 * reads them back in the same order, rejecting any count other than 4. The public getters call
 * Process() before they read the slot. EncryptInto uses the flags to pick a digest and a cipher,
 * then transforms the stored payload into the output buffer.
 */
namespace DataAccess
{
	using System;
	using System.Security.Cryptography;

	internal sealed class EncryptedPayload : Envelope2
	{
		private DsaParametersLoader.ConnectionSlot slot;

		public EncryptedPayload()
		{
			// Count starts at 4, the only value OnStart accepts, so a freshly built payload reads
			// back without error.
			this.slot = new DsaParametersLoader.ConnectionSlot();
			this.slot.Header = new HashedStreamWriter();
			this.slot.Payload = new ByteBuffer6();
			this.SetMode(3);
			this.slot.Count = 4;
			this.slot.Flags = 3;
		}

		public int Reset()
		{
			Process();
			return this.slot.Count;
		}

		public byte GetCrLf()
		{
			return this.slot.Flags;
		}

		public void SetFlags(byte flags)
		{
			// Returning early on an unchanged value skips the call to base.BeginRead() when
			// nothing differs.
			if (this.slot.Flags == flags)
			{
				return;
			}

			this.slot.Flags = flags;
			base.BeginRead();
		}

		public HashedStreamWriter BeginRead()
		{
			Process();
			return this.slot.Header;
		}

		public byte[] GetOsMajorVersion()
		{
			Process();
			return this.slot.Payload.GetBytes();
		}

		public int GetMode()
		{
			Process();
			return this.slot.Payload.GetLength();
		}

		public void EncryptInto(string name, ByteBuffer6 output)
		{
			try
			{
				BeginRead().ComputeDigest(output, name, CryptoHelpers2.GetUtf8ByteCount(this.slot.Flags));

				// With no payload bytes or a zero length there is nothing to transform, so output
				// keeps only what ComputeDigest left in it.
				if (this.GetOsMajorVersion() == null || GetMode() <= 0)
				{
					return;
				}

				SymmetricAlgorithm algorithm = CryptoHelpers2.CreateSymmetricAlgorithm(this.slot.Flags) as SymmetricAlgorithm;
				CryptoHelpers2.SetCipherMode(algorithm, CipherMode.CFB);
				CryptoHelpers2.SetPaddingMode(algorithm, PaddingMode.None);
				// The cipher is keyed with the bytes output holds after ComputeDigest. The IV
				// array length is the block size in bytes, so a 128-bit block gives 16.
				ICryptoTransform transform = EncryptorEventHandler.CreateDecryptor<SymmetricAlgorithm>(algorithm, output.GetBytes(), new byte[CryptoHelpers2.GetBlockSize(algorithm) / 8], 111, 70) as ICryptoTransform;
				output.Append(transform.TransformFinalBlock(this.GetOsMajorVersion(), 0, GetMode()));
			}
			catch (Exception ex)
			{
				// Any failure in the steps above is rethrown as AppException code 130, wrapping
				// the original exception.
				throw new AppException(ex, 130, CryptoHelpers2.LookupTypeName(130));
			}
		}

		protected internal override void OnBufferReady(ByteBuffer6 buffer)
		{
			Envelope2.WriteInt(buffer, this.slot.Count, 1);
			// Masking keeps only the low eight bits, matching the single byte that OnStart reads
			// back into Flags.
			Envelope2.WriteInt(buffer, this.slot.Flags & 255, 1);
			Envelope2.Serialize(buffer, this.slot.Header);

			// Only a negative length skips the payload; a zero length still reaches Append.
			if (this.slot.Payload.GetLength() < 0)
			{
				return;
			}

			buffer.Append(this.slot.Payload.GetBytes(), this.slot.Payload.GetLength());
		}

		protected internal override void OnStart()
		{
			this.slot.Count = ReadValue(1);
			this.slot.Flags = (byte)ReadValue(1);
			ReadFrom(this.slot.Header);
			// Clearing first keeps bytes from an earlier read out of the new payload.
			this.slot.Payload.Clear();
			CopyTo(this.slot.Payload, -1);

			// Any other count throws AppException 108 with a message that includes the count read.
			if (this.slot.Count == 4)
			{
				return;
			}

			ByteBuffer6 message = new ByteBuffer6();
			message.SetText(nsoftware.IPWorks.ECertMgr.Ⴍ(7, 3, 675238961));
			message.AppendInt(this.slot.Count);
			message.AppendText(MelmeTro.core.MIMEPart.Ⴃ(null, 4, 'z', 279026256));
			throw new AppException(108, message.GetText());
		}

		public override string ToString()
		{
			base.ToString();
			Output.AppendText(ResponseParser.DecodeStringFromTable(7, 851906396, 'Â'));
			// Reset() returns the count, so the count is the value printed here.
			Output.AppendInt(Reset());
			Output.AppendText(ResponseParser.DecodeStringFromTable(1, 851905892, 'ú'));
			Output.AppendText(CryptoHelpers2.LookupMnemonic(this.GetCrLf()));
			Output.AppendText(DaemonDataSourceFactory.ResolveName('Ú', 1, 1485156674, typeof(FileLocator)));
			Output.AppendText(ValueConverter.GetValueOr<object>(this.slot.Header, 374, 'Ł'));
			Output.AppendText(TDS.Core.TDS_Token.DecodeCachedString(typeof(UseDatabaseHandler), 5, 1094149239));
			CryptoHelpers2.WriteEncodedBlock(this.GetOsMajorVersion(), GetMode(), Output);
			return Output.GetText();
		}

		static EncryptedPayload()
		{
			// Runs once, before the type's first use.
			QueryNormalizer2.RegisterResourceResolver();
		}
	}

}
