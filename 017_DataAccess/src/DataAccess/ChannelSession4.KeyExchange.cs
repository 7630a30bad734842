/*
 * Builds and sends the client side of a key-exchange handshake, then derives and activates the
 * record ciphers. SendKeyExchange sends a certificate list. ProcessMessages uses the write
 * cipher's feedback size to choose between a signed RSA public key and a signed ephemeral key, and
 * the ephemeral key is stored as the transform's Handshake. DispatchOutgoing uses the read
 * cipher's feedback size to send either a random 48-byte secret or that stored Handshake's output,
 * derives the session key from it, then calls ProcessKeyExchange. FlushBuffers sets both cipher
 * suites, runs three derivation steps over the key store, and activates the ciphers last.
 */
using System;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
namespace DataAccess
{
	internal sealed partial class ChannelSession4
	{
		/// <summary>
		/// Each cipher's suite is set from its own id, then write, read and MAC blocks are
		/// processed from the store's IVs, secret and random value; both ciphers are activated only
		/// after all three steps.
		/// </summary>
		private void FlushBuffers(CryptoKeyStore a)
		{
			a.WriteCipher.SetSuite(a.WriteCipher.Ⴐ.GetId());
			a.ReadCipher.SetSuite(a.ReadCipher.Ⴐ.GetId());
			a.ProcessWriteBlocks(a.WriteIv, a.ReadIv);
			a.ProcessReadBlocks(a.Secret, a.Random);
			a.ProcessMacBlocks(a.ReadIv, a.Random);
			a.WriteCipher.Activate();
			a.ReadCipher.Activate();
		}
		/// <summary>
		/// Sends a two-byte message of type 21. For example, (2, 40) writes bytes 2 and 40. It uses
		/// the transform's version once a transform exists, otherwise the session's version.
		/// </summary>
		private void SendIntPair(int a, int b)
		{
			short version;
			if (this.context.Transform != null)
			{
				version = this.context.Transform.Version;
			}
			else
			{
				version = this.session.Version;
			}
			BinaryBuffer buffer = new BinaryBuffer(2);
			buffer.WriteByteValue(a);
			buffer.WriteByteValue(b);
			this.SendBuffer(21, version, buffer);
		}
		private byte[] GetPayloadBytes()
		{
			return (byte[])this.outputBuffer.ToArray();
		}
		private void SendKeyExchange()
		{
			BinaryBuffer buffer = (BinaryBuffer)this.CreateTokenBuffer(11);
			if (this.IsReady)
			{
				// When ready, a one-byte payload length goes first (0 when there is no payload),
				// then the payload itself.
				buffer.WriteByteValue((this.context.Transform.Payload != null) ? this.context.Transform.Payload.Length : 0);
				if (this.context.Transform.Payload != null)
				{
					buffer.WriteAll(this.context.Transform.Payload);
				}
			}
			if (this.context.Options != null)
			{
				BinaryBuffer chain = new BinaryBuffer();
				Certificate[] certificates;
				try
				{
					// If reading the chain throws ProtocolException, error 279 is reported and a
					// one-element chain holding Options alone is sent instead.
					certificates = (Certificate[])this.context.Options.GetCertificateChain();
				}
				catch (ProtocolException)
				{
					this.ReportError(279, MelmeTro.core.MIMEPart.Ⴃ(null, 4, '\u001d', 278936539));
					certificates = new Certificate[]
					{
						this.context.Options
					};
				}
				for (int num = 0; num < certificates.Length; num++)
				{
					// The last certificate is skipped only when the chain has more than one entry:
					// a chain of 3 sends indices 0 and 1, and a chain of 1 sends index 0.
					if (num == certificates.Length - 1 && num > 0)
					{
						continue;
					}
					byte[] encoded = certificates[num].GetRawCertBytes() as byte[];
					if (encoded == null || encoded.Length <= 0)
					{
						continue;
					}
					// Each entry is a 24-bit length followed by the encoded bytes. When ready, an
					// empty 16-bit extension field follows each entry.
					chain.WriteInt24(encoded.Length);
					chain.WriteAll(encoded);
					if (this.IsReady)
					{
						chain.WriteInt16(0);
					}
				}
				// The list is prefixed with its total length in 24 bits. Without Options, only a
				// zero length is sent.
				buffer.WriteInt24(chain.GetLength());
				buffer.WriteRange(chain.GetBuffer(), 0, chain.GetLength());
			}
			else
			{
				buffer.WriteInt24(0);
			}
			this.FlushBuffer(buffer);
			this.WriteLine(ResponseParser.DecodeStringFromTable(0, 851931253, 'è'));
		}
		private void ProcessMessages()
		{
			// Feedback sizes outside the listed cases send nothing here. Size 2 sends the RSA key
			// only when HasLargeRsaKey is true.
			switch (this.context.Transform.WriteCipher.Ⴐ.GetFeedbackSize())
			{
			case 2:
				if (this.context.Transform.HasLargeRsaKey())
				{
					this.SendPublicKey();
				}
				break;
			case 3:
				this.SendPublicKey();
				break;
			case 5:
			case 6:
			case 7:
			case 8:
			case 9:
			case 10:
				this.SendSessionKey();
				break;
			}
		}
		private void SendPublicKey()
		{
			RSAParameters rsaparameters = CryptoKeyStore.GetSharedRsaParameters();
			// Modulus and exponent lose any leading zero and each takes a 16-bit length, hence the
			// +4. For example, 256 and 3 bytes give 263.
			byte[] array = CryptoKeyStore.TrimLeadingZero(rsaparameters.Modulus);
			byte[] q = CryptoKeyStore.TrimLeadingZero(rsaparameters.Exponent);
			this.context.Transform.setRSAPublicKey(rsaparameters);
			BinaryBuffer buffer = new BinaryBuffer(checked(array.Length + checked(q.Length + 4)));
			buffer.WriteInt16(array.Length);
			buffer.WriteAll(array);
			buffer.WriteInt16(q.Length);
			buffer.WriteAll(q);
			byte[] array2 = (byte[])buffer.ToArray();
			BinaryBuffer buffer2 = (BinaryBuffer)this.CreateTokenBuffer(12);
			buffer2.WriteAll(array2);
			// The flag picks which pair of algorithm names is used for signing.
			bool flag = this.context.Transform.WriteCipher.Ⴐ.IsNumericType();
			string text;
			if (flag)
			{
				text = ReturnValueCommand.DecodeTableEntry(1079442564, 20, 5, 2L);
			}
			else
			{
				text = ReturnValueCommand.DecodeTableEntry(1079448482, 27, 1, 14L);
			}
			// Only for version 771 are two identifier bytes written ahead of the signature. With
			// the flag set, KeyKind 1 or 2 replaces both names.
			if (this.context.Transform.IsVersion771())
			{
				string text2 = TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.core.UpgSync), 5, 1094184775);
				if (flag && this.context.Transform.KeyKind == 1)
				{
					text2 = MelmeTro.core.ConnectionOption.DecodeString(0, 1116046151, 2);
					text = ResponseParser.DecodeStringAlternate(8, 333546381, '\u0002');
				}
				else if (flag && this.context.Transform.KeyKind == 2)
				{
					text2 = TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.Formatters.cot), 3, 1094128605);
					text = nsoftware.IPWorks.ECertMgr.Ⴍ(15, 4, 675225978);
				}
				buffer2.WriteAll(ParseTokenBytes(QueryPreparationStatement.ConcatenateValues<string, string>(text2, flag ? StringResolver.DecodeString(6L, null, 994091946, 2) : StringResolver.DecodeString(1L, null, 994091956, 5), 192, 214)));
			}
			// The signature covers only the serialized key parameters, not the type header, and is
			// sent with a 16-bit length.
			byte[] array3 = this.ComputeHmacSignature(array2, text);
			buffer2.WriteInt16(array3.Length);
			buffer2.WriteAll(array3);
			this.FlushBuffer(buffer2);
			this.WriteLine(DaemonDataSourceFactory.ResolveName('\u0099', 3, 1485175952, typeof(JsonToken)));
		}
		private void SendSessionKey()
		{
			CipherTransform4 handshake = CipherTransform4.CreateAlternate();
			handshake.ProcessMessage(this.context.Transform.WriteCipher.Ⴐ.IsTextType(), this.context.Length, false);
			// The first and third values are trimmed of a leading zero and the middle array is
			// not. Three 16-bit prefixes account for the +6.
			byte[] array = CryptoKeyStore.TrimLeadingZero(handshake.GetInput());
			byte[] array2 = (byte[])handshake.GetOutputArray();
			byte[] o = CryptoKeyStore.TrimLeadingZero(handshake.GetOutputBytes());
			BinaryBuffer buffer = new BinaryBuffer(checked(array.Length + array2.Length + o.Length + 6));
			buffer.WriteInt16(array.Length);
			buffer.WriteAll(array);
			buffer.WriteInt16(array2.Length);
			buffer.WriteAll(array2);
			buffer.WriteInt16(o.Length);
			buffer.WriteAll(o);
			byte[] array3 = (byte[])buffer.ToArray();
			BinaryBuffer buffer2 = (BinaryBuffer)this.CreateTokenBuffer(12);
			buffer2.WriteAll(array3);
			// A signature is appended only when the write cipher is not in AEAD mode.
			if (!this.context.Transform.WriteCipher.Ⴐ.IsAeadMode())
			{
				bool flag = this.context.Transform.WriteCipher.Ⴐ.IsNumericType();
				string text;
				if (flag)
				{
					text = ReturnValueCommand.DecodeTableEntry(1079442565, 11, 4, 8L);
				}
				else
				{
					text = ReturnValueCommand.DecodeTableEntry(1079448480, 18, 3, 3L);
				}
				if (this.context.Transform.IsVersion771())
				{
					string text2 = TDS.Core.TDS_Token.DecodeCachedString(typeof(EvdeFen.Functions.ATAN), 5, 1094184775);
					if (flag && this.context.Transform.KeyKind == 1)
					{
						text2 = MelmeTro.core.ConnectionOption.DecodeString(10, 1116046149, 0);
						text = ResponseParser.DecodeStringAlternate(2, 333546375, 'Ù');
					}
					else if (flag && this.context.Transform.KeyKind == 2)
					{
						text2 = TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.core.RemoveQualifier), 4, 1094128602);
						text = nsoftware.IPWorks.ECertMgr.Ⴍ(7, 6, 675225976);
					}
					buffer2.WriteAll(ParseTokenBytes(QueryPreparationStatement.ConcatenateValues<string, string>(text2, flag ? StringResolver.DecodeString(4L, null, 994091949, 5) : StringResolver.DecodeString(4L, null, 994091957, 4), 137, 159)));
				}
				byte[] array4 = this.ComputeHmacSignature(array3, text);
				buffer2.WriteInt16(array4.Length);
				buffer2.WriteAll(array4);
			}
			// This is stored before sending because SendEncryptedData later reads Handshake to
			// build its message.
			this.context.Transform.Handshake = handshake;
			this.FlushBuffer(buffer2);
			this.WriteLine(TDS.Core.TDS_Token.DecodeCachedString(typeof(CustomHashAlgorithm), 6, 1094138261));
		}
		private void DispatchOutgoing()
		{
			// Feedback sizes 1 and 2 send an encrypted random secret; every other size sends the
			// stored handshake output. ProcessKeyExchange runs in both cases.
			switch (this.context.Transform.ReadCipher.Ⴐ.GetFeedbackSize())
			{
			case 1:
			case 2:
				this.SendSequence();
				break;
			default:
				this.SendEncryptedData();
				break;
			}
			this.ProcessKeyExchange(this.context.Transform);
		}
		private void SendSequence()
		{
			// The first two bytes are overwritten with Revision's high and low bytes, so Revision
			// 0x0303 gives 3, 3. The session key is derived before WriteMessage encrypts the
			// secret, and the buffer is zeroed after sending.
			byte[] array = CryptoHelper.CreateRandomBytes(48);
			array[0] = (byte)(this.context.Transform.Revision >> 8);
			array[1] = checked((byte)(this.context.Transform.Revision & 255));
			this.ComputeSessionKey(array);
			BinaryBuffer buffer = (BinaryBuffer)this.CreateTokenBuffer(16);
			this.context.Transform.WriteMessage(array, buffer);
			this.FlushBuffer(buffer);
			this.WriteLine(TDS.Core.TDS_Token.DecodeCachedString(typeof(ZipStreamCodec), 3, 1094138202));
			this.ZeroFill(array);
		}
		private void SendEncryptedData()
		{
			// AppendStoredLength runs before the output is read, so the bytes sent reflect it.
			this.context.Transform.Handshake.AppendStoredLength();
			byte[] array = this.context.Transform.Handshake.GetOutputBytes();
			BinaryBuffer buffer = (BinaryBuffer)this.CreateTokenBuffer(16);
			checked
			{
				// An even length is sent whole. An odd length drops the first byte: a 65-byte
				// output sends bytes 1 to 64 with prefix 64.
				if (array.Length % 2 == 0)
				{
					buffer.WriteInt16(array.Length);
					buffer.WriteAll(array);
				}
				else
				{
					buffer.WriteInt16(array.Length - 1);
					buffer.WriteRange(array, 1, array.Length - 1);
				}
				this.FlushBuffer(buffer);
				this.WriteLine(nsoftware.IPWorks.ECertMgr.Ⴍ(14, 1, 675224246));
				// The final output, with any leading zero trimmed, becomes the session key input.
				// The untrimmed array is then zeroed.
				byte[] q = (byte[])this.context.Transform.Handshake.GetFinalOutput();
				this.ComputeSessionKey(CryptoKeyStore.TrimLeadingZero(q));
				this.ZeroFill(q);
			}
		}
	}
}
