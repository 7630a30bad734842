namespace App.Messaging
{
	/// <summary>
	/// AES-GCM of the AeadCipher2 family: 128-bit block, 128, 192 or 256-bit keys, tags of 96 to
	/// 128 bits (96 by default). The codecs run each call straight through GcmCore; Process ends
	/// the message and makes or checks the tag.
	/// </summary>
	internal sealed class AesGcmEngine : AeadCipher2
	{
		public AesGcmEngine()
		{
			legalBlockSizes = new KeySizes[] { new KeySizes(128, 128, 0) };
			legalKeySizes = new KeySizes[] { new KeySizes(128, 256, 64) };
			validTagLengths = new KeySizes[] { new KeySizes(96, 128, 8) };
			keySize = 128;
			blockSize = 128;
			feedbackSize = 128;
			try
			{
				SetTagLength(96);
			}
			catch (CryptoException)
			{
			}
		}

		public override void GenerateKey()
		{
			SetKey(CryptographyHelper.GenerateRandomBytes(keySize / 8));
		}

		public override void GenerateIV()
		{
			// A 12-byte IV becomes the counter block directly.
			SetIV(CryptographyHelper.GenerateRandomBytes(12));
		}

		public override IBufferedCodec CreateEncryptor(byte[] key, byte[] iv, byte[] associatedData)
		{
			return new GcmEncryptor(key, iv, associatedData, GetTagLength());
		}

		public override IBufferedCodec CreateDecryptor(byte[] key, byte[] iv, byte[] associatedData, byte[] tag)
		{
			return new GcmDecryptor(key, iv, associatedData, tag);
		}

		/// <summary>
		/// Starts a message when none is running: counter block from the IV, then the associated
		/// data into GHASH.
		/// </summary>
		private static void StartMessage(DigestState state, byte[] iv, byte[] associatedData)
		{
			if (state.BufferLength != 2)
			{
				GcmCore.Initialize(state);
				GcmCore.ProcessAad(state, iv);
				GcmCore.ProcessData(state, associatedData);
			}
		}

		private static DigestState CreateState(byte[] key)
		{
			DigestState state = new DigestState();
			state.Schedule32 = new uint[64];
			state.Round = AesAlgorithm2.ExpandKey(key, state.Schedule32, new uint[64]);
			return state;
		}

		internal sealed class GcmEncryptor : EncryptModeBase, IBufferedCodec, IStreamCodec, System.IDisposable
		{
			private DigestState gcmState;
			private byte[] gcmIV;
			private byte[] associatedData;
			private int tagLength;
			private byte[] tag;

			internal GcmEncryptor(byte[] key, byte[] iv, byte[] associatedData, int tagLength) : base(iv, 16, 16, CipherMode2.CBC, CacheLevel.None, 16)
			{
				reusable = true;
				multiBlock = true;
				bypassMode = true;
				gcmState = CreateState(key);
				gcmIV = iv;
				this.associatedData = associatedData;
				this.tagLength = tagLength;
			}

			private byte[] Encrypt(byte[] data)
			{
				StartMessage(gcmState, gcmIV, associatedData);
				byte[] output = new byte[data.Length];
				GcmCore.Transform(gcmState, data, output, true);
				return output;
			}

			protected override void EncryptBlock()
			{
				workBlock = Encrypt(workBlock);
			}

			/// <summary>
			/// Encrypts the last piece and closes the message; the tag (tagLength bits) is then
			/// available from GetBuffer.
			/// </summary>
			public override byte[] Process(byte[] input, int offset, int count)
			{
				if (offset + count > input.Length)
				{
					throw new System.Exception("Offset and length combination goes beyond bounds of array.");
				}
				byte[] data = new byte[count];
				System.Array.Copy(input, offset, data, 0, count);
				byte[] result = Encrypt(data);
				tag = new byte[tagLength / 8];
				GcmCore.FinalizeTag(gcmState, tag);
				return result;
			}

			public byte[] GetBuffer()
			{
				return tag;
			}

			/// <summary>
			/// The encryptor makes its tag and takes none in.
			/// </summary>
			public void SetBuffer(byte[] buffer)
			{
			}
		}

		internal sealed class GcmDecryptor : DecryptModeBase, IBufferedCodec, IStreamCodec, System.IDisposable
		{
			private DigestState gcmState;
			private byte[] gcmIV;
			private byte[] associatedData;
			private byte[] tag;

			internal GcmDecryptor(byte[] key, byte[] iv, byte[] associatedData, byte[] tag) : base(iv, 16, 16, CipherMode2.CBC, CacheLevel.None, 16)
			{
				reusable = true;
				multiBlock = true;
				bypassMode = true;
				gcmState = CreateState(key);
				gcmIV = iv;
				this.associatedData = associatedData;
				this.tag = tag;
			}

			private byte[] Decrypt(byte[] data)
			{
				StartMessage(gcmState, gcmIV, associatedData);
				byte[] output = new byte[data.Length];
				GcmCore.Transform(gcmState, output, data, false);
				return output;
			}

			protected override void DecryptBlock()
			{
				workBlock = Decrypt(workBlock);
			}

			/// <summary>
			/// Decrypts the last piece and checks the tag set before; a mismatch throws code 2001.
			/// </summary>
			public override byte[] Process(byte[] input, int offset, int count)
			{
				if (offset + count > input.Length)
				{
					throw new System.Exception("Offset and length combination goes beyond bounds of array.");
				}
				if (tag == null || tag.Length == 0)
				{
					throw new CodedException("Tag must be specified.");
				}
				// Tags shorter than the 96-bit minimum are not accepted.
				if (tag.Length < 96 / 8)
				{
					throw new CodedException(2001, "Failed to decrypt: invalid cipher/tag.");
				}
				byte[] data = new byte[count];
				System.Array.Copy(input, offset, data, 0, count);
				byte[] result = Decrypt(data);
				byte[] computed = new byte[tag.Length];
				GcmCore.FinalizeTag(gcmState, computed);
				int difference = tag.Length > 16 ? 1 : 0;
				for (int i = 0; i < tag.Length && i < 16; i++)
				{
					difference |= computed[i] ^ tag[i];
				}
				if (difference != 0)
				{
					throw new CodedException(2001, "Failed to decrypt: invalid cipher/tag.");
				}
				return result;
			}

			public byte[] GetBuffer()
			{
				return tag;
			}

			public void SetBuffer(byte[] buffer)
			{
				tag = buffer;
			}
		}
	}
}
