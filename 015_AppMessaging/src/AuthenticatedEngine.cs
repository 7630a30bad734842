namespace App.Messaging
{
	/// <summary>
	/// ChaCha20-Poly1305 (RFC 8439) behind AeadCipher. A message starts on its first data: the
	/// first keystream block at the initial counter keys Poly1305, the associated data is MACed,
	/// and data follows from the next counter. Process ends the message with the last data and
	/// makes or checks the tag. With the authenticated flag set the MAC covers associated data and
	/// ciphertext as they stand, without the zero padding and the length block.
	/// </summary>
	internal sealed class AuthenticatedEngine
	{
		private byte[] key;
		private byte[] nonce;
		private byte[] associatedData;
		private byte[] tag;
		private int tagBits = 128;
		private long counter;
		private bool encrypting = true;
		private bool authenticated;
		private bool started;
		private long dataLength;
		private uint[] state = new uint[16];
		private uint[] work = new uint[16];
		private byte[] keystream = new byte[64];
		private int position;
		private Poly1305Mac mac = new Poly1305Mac();

		public void Init(byte[] key, byte[] nonce, byte[] associatedData, byte[] tag, int tagBits, long counter, bool encrypting)
		{
			this.key = key;
			this.nonce = nonce;
			this.associatedData = associatedData;
			this.tag = tag;
			this.tagBits = tagBits;
			this.counter = counter;
			this.encrypting = encrypting;
			started = false;
		}

		public void SetAuthenticated(bool value)
		{
			authenticated = value;
		}

		/// <summary>
		/// Sets nonce, associated data and tag for the next message and drops any message under way.
		/// </summary>
		public void ProcessAad(byte[] nonce, byte[] associatedData, byte[] tag, int tagBits)
		{
			this.nonce = nonce;
			this.associatedData = associatedData;
			this.tag = tag;
			this.tagBits = tagBits;
			started = false;
		}

		public byte[] GetTag()
		{
			return tag;
		}

		public void SetTag(byte[] value)
		{
			tag = value;
		}

		public byte[] EncryptBlock(byte[] data)
		{
			encrypting = true;
			return ProcessData(data, true);
		}

		public byte[] DecryptBlock(byte[] data)
		{
			encrypting = false;
			return ProcessData(data, false);
		}

		/// <summary>
		/// Handles the last data of the message and closes it.
		/// </summary>
		public byte[] Process(byte[] input, int offset, int count)
		{
			if (offset + count > input.Length)
			{
				throw new System.Exception("Offset and length combination goes beyond bounds of array.");
			}
			byte[] data = new byte[count];
			System.Array.Copy(input, offset, data, 0, count);
			byte[] result = ProcessData(data, encrypting);
			if (!authenticated)
			{
				MacPadding(dataLength);
				byte[] lengths = new byte[16];
				WriteUInt64LE(lengths, 0, associatedData == null ? 0 : associatedData.Length);
				WriteUInt64LE(lengths, 8, dataLength);
				mac.Update(lengths, 0, lengths.Length);
			}
			mac.FinalBlock(new byte[0], 0, 0);
			byte[] computed = mac.GetTag();
			started = false;
			if (encrypting)
			{
				tag = new byte[tagBits / 8];
				System.Array.Copy(computed, 0, tag, 0, tag.Length);
			}
			else
			{
				if (tag == null || tag.Length == 0)
				{
					throw new CodedException("Tag must be specified.");
				}
				int difference = tag.Length > computed.Length ? 1 : 0;
				for (int i = 0; i < tag.Length && i < computed.Length; i++)
				{
					difference |= computed[i] ^ tag[i];
				}
				if (difference != 0)
				{
					throw new CodedException(2001, "Failed to decrypt: invalid cipher/tag.");
				}
			}
			return result;
		}

		private void Start()
		{
			ChaCha20Core.SetupState(state, key, nonce, counter);
			byte[] macKey = new byte[64];
			ChaCha20Core.XorKeystream(macKey, state, work, keystream, 0);
			byte[] polyKey = new byte[32];
			System.Array.Copy(macKey, 0, polyKey, 0, 32);
			mac.Reset();
			mac.SetKey(polyKey);
			position = 0;
			dataLength = 0;
			byte[] aad = associatedData ?? new byte[0];
			mac.Update(aad, 0, aad.Length);
			if (!authenticated)
			{
				MacPadding(aad.Length);
			}
			started = true;
		}

		private byte[] ProcessData(byte[] data, bool encrypt)
		{
			if (!started)
			{
				Start();
			}
			if (data == null)
			{
				data = new byte[0];
			}
			if (!encrypt)
			{
				mac.Update(data, 0, data.Length);
			}
			ChaCha20Core.XorKeystream(data, state, work, keystream, position);
			position = (position + data.Length) % 64;
			if (encrypt)
			{
				mac.Update(data, 0, data.Length);
			}
			dataLength += data.Length;
			return data;
		}

		private void MacPadding(long length)
		{
			int remainder = (int)(length % 16);
			if (remainder > 0)
			{
				byte[] padding = new byte[16 - remainder];
				mac.Update(padding, 0, padding.Length);
			}
		}

		private static void WriteUInt64LE(byte[] buffer, int offset, long value)
		{
			for (int i = 0; i < 8; i++)
			{
				buffer[offset + i] = (byte)(value >> (8 * i));
			}
		}
	}
}
