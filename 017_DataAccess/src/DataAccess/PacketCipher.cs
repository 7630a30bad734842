/*
 * Encrypts or decrypts one length-prefixed packet at a time. Each packet is a 4-byte header, a
 * body and a trailing tag of GetKeyBits()/8 bytes. FlushOutput reads the body length from the
 * header, waits until the whole packet is present, then hands it to ProcessPacket. ProcessPacket
 * keys the cipher from the header and nonce, transforms the body and writes the header, the body
 * and, when encrypting, the tag. With the header-key option, a second hash state processes each
 * header through TransformCore.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;

namespace DataAccess
{
	internal sealed class PacketCipher : ICryptoTransform, IDisposable
	{
		private bool isEncryptor;

		/// <summary>
		/// Holds the packet being assembled. It is null between packets and gets its size once the
		/// 4-byte header can be read.
		/// </summary>
		private byte[] pending;

		private byte[] headerKey;

		private bool disposed;

		private ColumnNullCheckRewriter.RewriteContext context;

		public PacketCipher(byte[] key, byte[] iv, int keyBits, bool encrypt, bool useHeaderKey)
		{
			context = new ColumnNullCheckRewriter.RewriteContext();
			context.Primary = null;
			isEncryptor = false;
			pending = null;
			context.Secondary = null;
			headerKey = null;
			disposed = false;
			try
			{
				if (useHeaderKey)
				{
					context.Primary = (BlockCipher)BlockCipher.CreateFromName(BlockCipher.Suffix);
					((AesCipher4)context.Primary).SetEnabled(true);
					// Bytes 32 to 63 of the supplied key become the header key, and bytes 0 to 31
					// become the cipher key.
					headerKey = StringDecoder.SliceBytes(key, 32, 32);
					key = StringDecoder.SliceBytes(key, 0, 32);
					context.Secondary = new HashState2();
				}
				else
				{
					context.Primary = (BlockCipher)BlockCipher.Create();
				}
				context.Primary.SetKeyBytes(key);
				context.Primary.SetIVBytes(iv);
				context.Primary.SetKeyBits(keyBits);
			}
			catch (CryptographicException)
			{
			}
			isEncryptor = encrypt;
		}

		public int TransformCore(byte[] input, int offset, byte[] nonce, byte[] output, int outputOffset)
		{
			// Reset and Compress with headerKey and the nonce, so each header is processed from a
			// fresh state tied to the current nonce.
			context.Secondary.Reset();
			context.Secondary.Compress(headerKey, nonce, 0L);
			byte[] header = StringDecoder.SliceBytes(input, offset, 4);
			context.Secondary.Absorb(header);
			if (output == null)
			{
				// With no output buffer, the header bytes after Absorb are read as the body
				// length. FlushOutput uses this when decrypting with the header key.
				return StringDecoder.ReadUInt32(header, 0, 4);
			}
			TimeHelper.CopyBlock(header, 0, output, outputOffset, 4);
			return 0;
		}

		public int FlushOutput(byte[] nonce, byte[] input, int offset, int count, byte[] output, int outputOffset)
		{
			if (pending == null)
			{
				if (count < 4)
				{
					// Fewer than 4 bytes means the length cannot be read yet, so 0 reports that
					// nothing was consumed.
					return 0;
				}
				if (context.Secondary != null && !isEncryptor)
				{
					// Total size is header plus body plus tag. A length of 32 with GetKeyBits() of
					// 128 gives 4 + 32 + 16 = 52 bytes.
					pending = new byte[4 + TransformCore(input, offset, nonce, null, 0) + context.Primary.GetKeyBits() / 8];
				}
				else
				{
					pending = new byte[4 + StringDecoder.ReadUInt32(input, offset, 4) + context.Primary.GetKeyBits() / 8];
				}
			}
			if (count < pending.Length)
			{
				// Returns 0 until the whole packet is available. The sized pending buffer is kept
				// for the next call.
				return 0;
			}
			try
			{
				// Without Secondary, the body must fill whole 16-byte blocks. A 52-byte packet
				// with a 16-byte tag leaves 32 body bytes and passes, while 30 would throw 1014.
				if (context.Secondary == null && (GetPendingLength() - 4 - context.Primary.GetKeyBits() / 8) % 16 != 0)
				{
					throw new AppException((short)1014, ResponseParser.DecodeStringAlternate(2, 333567840, 'û'));
				}
				if (context.Secondary != null && isEncryptor)
				{
					// When encrypting with the header key, the header is rewritten in place in the
					// input before the copy below.
					TransformCore(input, offset, nonce, input, offset);
				}
				TimeHelper.CopyBlock(input, offset, pending, 0, pending.Length);
				ProcessPacket(nonce, pending, output, outputOffset);
			}
			catch (Exception ex)
			{
				string text = EvdeFen.Functions.MINUTE.FormatMessage<string, string, string, string>(MelmeTro.core.MIMEPart.DecodeString(null, 6, '^', 279021150), isEncryptor ? ResponseParser.DecodeStringAlternate(5, 333567768, 'D') : ResponseParser.DecodeStringAlternate(2, 333567762, 'v'), ResponseParser.DecodeStringFromTable(5, 851917943, '\u009F'), AppException.GetMessage(ex), '!', '=');
				throw new AppException((short)1015, text);
			}
			// The length is read before pending is cleared, so the caller learns how many input
			// bytes this packet used.
			int result = pending.Length;
			pending = null;
			return result;
		}

		private void ProcessPacket(byte[] nonce, byte[] packet, byte[] output, int outputOffset)
		{
			int length = packet.Length;
			byte[] header = new byte[4];
			TimeHelper.CopyBlock(packet, 0, header, 0, header.Length);
			TimeHelper.CopyBlock(packet, 0, output, outputOffset, 4);
			outputOffset += 4;
			int tagLength = context.Primary.GetKeyBits() / 8;
			ICryptoStreamTransform transform;
			if (isEncryptor)
			{
				// Both directions key the cipher with the packet header and use the current nonce
				// as IV.
				context.Primary.SetKey(header);
				context.Primary.SetIVBytes(nonce);
				transform = (ICryptoStreamTransform)EncryptorFactory.CreateEncryptor<SymmetricAlgorithm>(context.Primary, '\u0085', 'ø');
			}
			else
			{
				context.Primary.SetKey(header);
				context.Primary.SetIVBytes(nonce);
				byte[] expectedTag = new byte[tagLength];
				// The expected tag is the last tagLength bytes, given to the cipher before the
				// decryptor is built.
				TimeHelper.CopyBlock(packet, length - tagLength, expectedTag, 0, tagLength);
				context.Primary.SetExtraKey(expectedTag);
				transform = (ICryptoStreamTransform)MelmeTro.core.ServiceForm.CreateDecryptor<SymmetricAlgorithm>(context.Primary, '\'', 120);
			}
			// Only the body is transformed: it skips the 4-byte header and stops before the tag.
			byte[] body = transform.TransformFinalBlock(packet, 4, length - 4 - tagLength);
			TimeHelper.CopyBlock(body, 0, output, outputOffset, body.Length);
			if (isEncryptor)
			{
				byte[] tag = transform.GetOutput();
				// The tag follows the body, so encrypted output is header, body, tag.
				TimeHelper.CopyBlock(tag, 0, output, outputOffset + body.Length, tag.Length);
			}
			// Runs after every packet on the nonce array, so the next packet is processed with the
			// nonce as left by this call.
			ChannelStream.IncrementCounter(nonce);
		}

		public int GetPendingLength()
		{
			int result = 0;
			if (pending != null)
			{
				result = pending.Length;
			}
			return result;
		}

		public bool IsReusable()
		{
			return true;
		}

		public bool SupportsMultipleBlocks()
		{
			return true;
		}

		public int GetInputBlockLength()
		{
			// Block sizes report 16 bytes, matching the body alignment checked in FlushOutput.
			return 16;
		}

		public int GetOutputBlockLength()
		{
			return 16;
		}

		public int TransformBlock(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset)
		{
			return 0;
		}

		public byte[] TransformFinalBlock(byte[] inputBuffer, int inputOffset, int inputCount)
		{
			return null;
		}

		public bool CanReuseTransform
		{
			get
			{
				return IsReusable();
			}
		}

		public bool CanTransformMultipleBlocks
		{
			get
			{
				return SupportsMultipleBlocks();
			}
		}

		public int InputBlockSize
		{
			get
			{
				return GetInputBlockLength();
			}
		}

		public int OutputBlockSize => GetOutputBlockLength();

		protected void ReleaseResources(bool disposing)
		{
			// Only sets the flag, so Dispose and the finalizer can both run without effect beyond
			// the first call.
			if (!disposed)
			{
				disposed = true;
			}
		}

		~PacketCipher()
		{
			ReleaseResources(false);
		}

		public void Dispose()
		{
			ReleaseResources(true);
		}

		static PacketCipher()
		{
			// Runs once, before the type is first used.
			QueryNormalizer2.RegisterResourceResolver();
		}

		internal static Encoding GetEncoding(short kind, int key)
		{
			Encoding result;
			// A key xor kind of 118 selects UTF8, 119 Default and 120 BigEndianUnicode. Any other
			// value returns null.
			switch ((key ^ kind) - 118)
			{
			case 0:
				result = Encoding.UTF8;
				break;
			case 1:
				result = Encoding.Default;
				break;
			case 2:
				result = Encoding.BigEndianUnicode;
				break;
			default:
				result = null;
				break;
			}
			return result;
		}

		/// <summary>
		/// Auto layout lets the runtime order the two fields.
		/// </summary>
		[StructLayout(LayoutKind.Auto)]
		internal struct SliceBuffers
		{
			internal MelmeTro.core.j2cs.JavaArrayList<execmodel.OrSlice> slices;

			internal execmodel.OrSlice current;
		}
	}
}
