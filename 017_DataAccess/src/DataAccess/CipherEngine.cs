/*
 * Authenticates associated data and payload with a MAC keyed for each message, then either
 * produces or checks a tag. Configure or SetBuffers supplies the nonce, associated data and tag,
 * and Configure also supplies the key. Encrypt, Decrypt and Transform then run ProcessData. On
 * first use per message, ProcessData derives the MAC key from key, nonce and counter and feeds in
 * the padded associated data. Transform ends the message by padding the data, appending both
 * lengths and finishing the MAC, then returns the state to 0 so the next message derives a new
 * key.
 */
using System;
using System.Security.Cryptography;

namespace DataAccess
{
	internal sealed class CipherEngine
	{
		/// <summary>
		/// Progress of the current message: 0 before key setup, 1 once associated data is fed, 2
		/// while payload bytes may be fed.
		/// </summary>
		private int state;

		private bool encrypting;

		private byte[] tag;

		private byte[] associatedData;

		private byte[] nonce;

		/// <summary>
		/// When true, zero padding and the length trailer are skipped, both after associated data
		/// and before the tag.
		/// </summary>
		private bool finalBlock;

		private ConnectionSettings4.CipherContext context;

		public CipherEngine()
		{
			this.context = new ConnectionSettings4.CipherContext();
			this.context.Hash = new HashState2();
			this.context.Mac = new Poly1305();
			this.state = 0;
			this.context.DataLength = 0L;
			this.encrypting = true;
			this.tag = new byte[16];
			this.context.TagBits = 128;
			this.associatedData = null;
			this.nonce = null;
			this.context.Key = null;
			this.context.Counter = 0L;
			this.finalBlock = false;
			this.Reset();
		}

		/// <summary>
		/// Drops key, nonce and associated data, so Configure and SetBuffers must run again before
		/// the next ProcessData; always returns 0.
		/// </summary>
		public int Reset()
		{
			this.context.Hash.Reset();
			this.context.Mac.Reset();
			this.state = 0;
			this.context.DataLength = 0L;
			this.encrypting = true;
			this.tag = new byte[16];
			this.context.TagBits = 128;
			this.associatedData = null;
			this.nonce = null;
			this.context.Key = null;
			this.context.Counter = 0L;
			this.finalBlock = false;
			return 0;
		}

		public byte[] GetIv()
		{
			return this.tag;
		}

		public void SetIv(byte[] value)
		{
			this.tag = value;
		}

		public void SetFinalBlock(bool value)
		{
			this.finalBlock = value;
		}

		/// <summary>
		/// Unlike SetBuffers, this also sets key, counter and direction, and reinitializes the MAC
		/// rather than resetting it.
		/// </summary>
		public void Configure(byte[] key, byte[] nonce, byte[] associatedData, byte[] tag, int tagBits, long counter, bool encrypting)
		{
			this.context.Key = key;
			this.nonce = nonce;
			this.associatedData = associatedData;
			this.tag = tag;
			this.context.TagBits = tagBits;
			this.context.Counter = counter;
			this.encrypting = encrypting;
			this.context.Mac.Reinitialize();
		}

		public void SetBuffers(byte[] nonce, byte[] associatedData, byte[] tag, int tagBits)
		{
			this.nonce = nonce;
			this.associatedData = associatedData;
			this.tag = tag;
			this.context.TagBits = tagBits;
			this.context.Hash.Reset();
			this.context.Mac.Reset();
			this.context.DataLength = 0L;
			this.state = 0;
		}

		/// <summary>
		/// Only feeds data into the MAC and hash state without finishing; Transform must follow to
		/// obtain or check the tag.
		/// </summary>
		public byte[] Encrypt(byte[] data)
		{
			data = this.ProcessData(data, true);
			this.encrypting = true;
			return data;
		}

		public byte[] Decrypt(byte[] data)
		{
			byte[] result = this.ProcessData(data, false);
			this.encrypting = false;
			return result;
		}

		/// <summary>
		/// Uses the stored tag as the expected value when decrypting, with the direction flag last
		/// set by Configure, Encrypt or Decrypt.
		/// </summary>
		public byte[] Transform(byte[] data, int offset, int count)
		{
			return this.CompleteBlock(data, offset, count, this.tag, this.encrypting);
		}

		/// <summary>
		/// The 64-byte buffer is passed to the hash state after it compresses key, nonce and
		/// counter, and then becomes the MAC key.
		/// </summary>
		private void InitializeKeyStream(byte[] key, byte[] nonce, long counter)
		{
			byte[] macKey = new byte[64];
			this.context.Hash.Compress(key, nonce, counter);
			this.context.Hash.Absorb(macKey);
			this.context.Mac.SetKey(macKey);
			this.state = 0;
		}

		private void AuthenticatePadded(byte[] data)
		{
			// Example: 20 bytes leave remainder 4, so 12 zero bytes follow to reach a multiple of
			// 16.
			int remainder = data.Length % 16;
			this.context.Mac.Update(data, 0, data.Length);
			if (remainder > 0 && !this.finalBlock)
			{
				byte[] padding = new byte[16 - remainder];
				this.context.Mac.Update(padding, 0, padding.Length);
			}
			this.state = 1;
		}

		private byte[] ProcessData(byte[] data, bool encrypt)
		{
			// Key setup runs once per message; later calls find state 2 and only append data.
			if (this.state != 2)
			{
				this.InitializeKeyStream(this.context.Key, this.nonce, this.context.Counter);
				this.AuthenticatePadded(this.associatedData);
				if (this.state == 1)
				{
					this.state = 2;
				}
			}
			if (this.state != 2)
			{
				throw new CryptographicException(MelmeTro.core.ConnectionOption.DecodeString(3, 1116046154, 0));
			}
			if (data == null)
			{
				data = new byte[0];
			}
			// Running payload total, used later for padding and the length trailer.
			this.context.DataLength += (long)data.Length;
			// The order differs by direction: encryption absorbs into the hash before the MAC
			// update, and decryption updates the MAC first.
			if (encrypt)
			{
				this.context.Hash.Absorb(data);
				this.context.Mac.Update(data, 0, data.Length);
			}
			else
			{
				this.context.Mac.Update(data, 0, data.Length);
				this.context.Hash.Absorb(data);
			}
			return data;
		}

		private byte[] CompleteBlock(byte[] input, int offset, int count, byte[] expectedTag, bool encrypt)
		{
			// Offset plus count must fit within input; the slice is copied before processing.
			if (offset + count > input.Length)
			{
				throw new Exception(DaemonDataSourceFactory.ResolveName('Û', 2, 1485170726, typeof(nsoftware.IPWorksSSH.EPSClient)));
			}
			byte[] buffer = new byte[count];
			Array.Copy(input, offset, buffer, 0, count);
			byte[] result = this.ProcessData(buffer, encrypt);
			if (this.state != 2)
			{
				throw new CryptographicException(ResponseParser.DecodeStringAlternate(0, 333556298, '\u001B'));
			}
			if (!this.finalBlock)
			{
				byte[] lengthBlock = new byte[8];
				// With DataLength 20, 12 zero bytes pad the payload, then two 8-byte lengths
				// follow: associated data length, then total data length.
				int remainder = (int)(this.context.DataLength % 16L);
				if (remainder > 0)
				{
					byte[] padding = new byte[16 - remainder];
					this.context.Mac.Update(padding, 0, padding.Length);
				}
				CipherEngine.WriteLengthLE(lengthBlock, (ulong)this.associatedData.Length);
				this.context.Mac.Update(lengthBlock, 0, lengthBlock.Length);
				CipherEngine.WriteLengthLE(lengthBlock, (ulong)this.context.DataLength);
				this.context.Mac.Update(lengthBlock, 0, lengthBlock.Length);
			}
			this.context.Mac.Finish();
			// Encryption copies the first TagBits/8 MAC bytes (16 for 128 bits) into the tag,
			// allocating it if null; decryption rejects a missing or empty expected tag and raises
			// error 2001 on mismatch.
			if (encrypt)
			{
				if (this.tag == null)
				{
					this.tag = new byte[this.context.TagBits / 8];
				}
				Array.Copy(this.context.Mac.GetTag(), 0, this.tag, 0, this.context.TagBits / 8);
			}
			else
			{
				if (expectedTag == null || expectedTag.Length == 0)
				{
					throw new CryptographicException(MelmeTro.core.MIMEPart.Ⴃ(null, 5, 'Þ', 278950091));
				}
				if (!StringDecoder.BytesEqualLength(expectedTag, this.context.Mac.GetTag()))
				{
					throw new AppException(2001, MelmeTro.core.MIMEPart.Ⴃ(null, 6, '\u0092', 278921224));
				}
			}
			// Back to 0 so the next call derives a new MAC key.
			this.state = 0;
			return result;
		}

		/// <summary>
		/// Writes the low 32 bits and then the high 32 bits, each least significant byte first; for
		/// example, 20 becomes 14 00 00 00 00 00 00 00.
		/// </summary>
		private static void WriteLengthLE(byte[] buffer, ulong value)
		{
			int high = (int)(value >> 32);
			if (buffer == null || buffer.Length < 8)
			{
				buffer = new byte[8];
			}
			for (int i = 0; i < 4; i++)
			{
				buffer[i] = (byte)(value >> 8 * i);
			}
			for (int i = 0; i < 4; i++)
			{
				buffer[4 + i] = (byte)(high >> 8 * i);
			}
		}

		/// <summary>
		/// Runs once, before the type is first used.
		/// </summary>
		static CipherEngine()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}
	}
}
