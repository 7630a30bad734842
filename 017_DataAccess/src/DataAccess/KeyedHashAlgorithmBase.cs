/*
 * Computes an HMAC-style keyed hash. The hash name sets a block size of 64 or 128 bytes, and the
 * key is folded into inner and outer pads. Input streams through the inner hash in whole blocks.
 * The final value is the outer hash over the outer pad followed by the inner digest. A hashing
 * flag is set on the first HashCore call and cleared by Initialize and HashFinal; while it is set,
 * the key cannot change.
 */
using System;
using System.Security.Cryptography;
using System.Windows.Forms;
using nsoftware.IPWorksEncrypt;

namespace DataAccess
{
	internal abstract class KeyedHashAlgorithmBase : KeyedHashAlgorithm
	{
		/// <summary>
		/// True from the first HashCore call until the next Initialize or HashFinal; while set, the
		/// inner pad has already been fed to the inner hash.
		/// </summary>
		private bool hashing;
		private byte[] innerPad;
		/// <summary>
		/// Collects input bytes until a full block is gathered; it is allocated on the first
		/// HashCore call of each computation, and state.BufferedCount holds how full it is.
		/// </summary>
		private byte[] block;
		private ERC4.KeyedHashState state;
		/// <summary>
		/// The order matters: ValidateKey sets the block size and allocates the pads, and
		/// InitializeHashAlgorithms creates InnerHash, which SetKeyInternal uses for keys longer
		/// than a block.
		/// </summary>
		protected KeyedHashAlgorithmBase(string a, byte[] b)
		{
			state = new ERC4.KeyedHashState();
			hashing = false;
			state.InnerHash = null;
			state.OuterHash = null;
			block = null;
			state.BufferedCount = 0;
			state.BlockSize = 64;
			ValidateKey(a);
			InitializeHashAlgorithms(a);
			SetKeyInternal(b);
		}

		/// <summary>
		/// Maps the hash name to a block size by comparing it, ignoring case, with seven names; two
		/// select 128 bytes and the rest 64, and an unknown name throws CryptographicException
		/// before any pad is allocated.
		/// </summary>
		public void ValidateKey(string a)
		{
			if (
				ByteConverter.EqualsOrdinalIgnoreCase(a, ReturnValueCommand.DecodeTableEntry(1079448486, 3, 5, 8L))
			)
			{
				state.BlockSize = 64;
			}
			else
			{
				if (
					ByteConverter.EqualsOrdinalIgnoreCase(a, DaemonDataSourceFactory.ResolveName('è', 6, 1485170888, typeof(ParseState2)))
				)
				{
					state.BlockSize = 64;
				}
				else
				{
					if (
						ByteConverter.EqualsOrdinalIgnoreCase(a, ResponseParser.DecodeStringAlternate(8, 333546381, '5'))
					)
					{
						state.BlockSize = 64;
					}
					else
					{
						if (
							ByteConverter.EqualsOrdinalIgnoreCase(a, nsoftware.IPWorks.ECertMgr.Ⴍ(8, 7, 675225977))
						)
						{
							state.BlockSize = 128;
						}
						else
						{
							if (
								ByteConverter.EqualsOrdinalIgnoreCase(a, MelmeTro.Formatters.toitalic.Ⴃ(991511229, 'I', 7))
							)
							{
								state.BlockSize = 128;
							}
							else
							{
								if (
									ByteConverter.EqualsOrdinalIgnoreCase(a, ReturnValueCommand.DecodeTableEntry(1079458862, 7, 3, 14L))
								)
								{
									state.BlockSize = 64;
								}
								else
								{
									if (
										ByteConverter.EqualsOrdinalIgnoreCase(a, StringResolver.DecodeString(5L, null, 994126759, 8))
									)
									{
										state.BlockSize = 64;
									}
									else
									{
										throw new CryptographicException(ConditionNormalizer2.ConcatOrReplace<string, string, string>(MelmeTro.core.ConnectionOption.DecodeString(3, 1116052701, 1), a, MelmeTro.core.ConnectionOption.DecodeString(0, 1116039895, 8), '\'', 77));
									}
								}
							}
						}
					}
				}
			}
			// Each pad is sized to the block size, so one pad fills exactly one hash block.
			innerPad = new byte[state.BlockSize];
			state.OuterPad = new byte[state.BlockSize];
		}

		public void InitializeHashAlgorithms(string a)
		{
			state.HashName = a;
			state.InnerHash = CreateHashAlgorithm(state.HashName);
			state.OuterHash = CreateHashAlgorithm(state.HashName);
			hashing = false;
			// HashSizeValue is in bits, so a 256-bit hash gives a 32-byte HashValue.
			HashSizeValue = CryptoHelper.GetHashSize(state.OuterHash);
			HashValue = new byte[HashSizeValue / 8];
		}

		protected virtual HashAlgorithm CreateHashAlgorithm(string a)
		{
			return (HashAlgorithm)CryptoHelper.CreateHashAlgorithm(a);
		}

		public override byte[] Key
		{
			get
			{
				return base.Key;
			}
			set
			{
				SetKeyInternal(value);
			}
		}

		public void SetKeyInternal(byte[] a)
		{
			// Changing the key mid-computation would leave the inner hash started with the old
			// pad, so it is refused.
			if (hashing)
			{
				throw new CryptographicException(nsoftware.IPWorks.ECertMgr.Ⴍ(9, 4, 675225820));
			}
			if (a == null)
			{
				KeyValue = new byte[0];
			}
			else if (a.Length <= state.BlockSize)
			{
				KeyValue = (byte[])BlockEncoder.Combine<Array>(a, 353, 291);
			}
			else
			{
				// Keys longer than one block go through ComputeHash with InnerHash instead of
				// being used directly.
				KeyValue = MelmeTro.Formatters.md5hash.ComputeHash<HashAlgorithm>(state.InnerHash, a, 705, 657);
			}
			// The pads are cleared first so that bytes from an earlier, longer key do not survive
			// past the new key's length.
			for (int num = 0; num < state.BlockSize; num++)
			{
				innerPad[num] = 0;
				state.OuterPad[num] = 0;
			}
			int count = KeyValue.Length;
			TimeHelper.CopyBlock(KeyValue, 0, innerPad, 0, count);
			TimeHelper.CopyBlock(KeyValue, 0, state.OuterPad, 0, count);
			for (int num = 0; num < state.BlockSize; num++)
			{
				// These are the HMAC inner and outer constants 0x36 and 0x5C; with a 20-byte key
				// and a 64-byte block, inner bytes 0 to 19 become key XOR 0x36 and bytes 20 to 63
				// become 0x36.
				innerPad[num] ^= 54;
				state.OuterPad[num] ^= 92;
			}
		}

		protected override void Dispose(bool A_0)
		{
			base.Dispose(A_0);
		}

		public override void Initialize()
		{
			// Returns to the state before any input, so the next HashCore call starts a fresh
			// inner hash with the inner pad.
			hashing = false;
			state.BufferedCount = 0;
			MelmeTro.Formatters.toupper.InitializeHash<HashAlgorithm>(state.InnerHash, 132, '\u0080');
			state.OuterHash.Initialize();
		}

		protected override void HashCore(byte[] a, int b, int c)
		{
			int num = 0;
			// The first call of a computation starts the inner hash with one full block of inner
			// pad.
			if (!hashing)
			{
				MelmeTro.Formatters.toupper.InitializeHash<HashAlgorithm>(state.InnerHash, 1007, '\u03EB');
				PushPatternMocker.TransformHashBlock<HashAlgorithm>(state.InnerHash, innerPad, 0, state.BlockSize, innerPad, 0, 'è', 214);
				block = new byte[state.BlockSize];
				hashing = true;
			}
			while (num < c)
			{
				// Each pass copies a chunk sized by ComputeSlot from the free space in block and
				// the unread byte count; a full block goes to the inner hash and the buffer
				// empties.
				int num2 = TableBuilder.ComputeSlot(block.Length - state.BufferedCount, c - num, 662, '\u02F7');
				TimeHelper.CopyBlock(a, b + num, block, state.BufferedCount, num2);
				state.BufferedCount += num2;
				num += num2;
				if (state.BufferedCount == block.Length)
				{
					PushPatternMocker.TransformHashBlock<HashAlgorithm>(state.InnerHash, block, 0, block.Length, block, 0, '\u0357', 873);
					state.BufferedCount = 0;
				}
			}
		}

		protected override byte[] HashFinal()
		{
			// Feeds the partial block left in the buffer, which may be empty, as the last inner
			// input, then ends the computation so the key may change again.
			execmodel.VariableRange.ComputeHashBytes<HashAlgorithm>(state.InnerHash, block, 0, state.BufferedCount, 1021, 994);
			state.BufferedCount = 0;
			hashing = false;
			byte[] innerHash = CryptoHelper.ComputeHash(state.InnerHash);
			// The outer hash is restarted and fed the outer pad and then the inner digest; its
			// result, cut to HashSizeValue/8 bytes, is copied into HashValue.
			MelmeTro.Formatters.toupper.InitializeHash<HashAlgorithm>(state.OuterHash, 122, '~');
			PushPatternMocker.TransformHashBlock<HashAlgorithm>(state.OuterHash, state.OuterPad, 0, state.BlockSize, state.OuterPad, 0, 'Ĵ', 266);
			execmodel.VariableRange.ComputeHashBytes<HashAlgorithm>(state.OuterHash, innerHash, 0, innerHash.Length, 1005, 1010);
			TimeHelper.CopyBlock(CryptoHelper.ComputeHash(state.OuterHash), 0, HashValue, 0, HashSizeValue / 8);
			return HashValue;
		}

		/// <summary>
		/// Sets a.Text to b cast to string only when c XOR d equals 75; otherwise it does nothing.
		/// </summary>
		internal static void SetControlText<T0, T1>(T0 a, T1 b, char c, char d) where T0 : Control where T1 : class
		{
			if ((d ^ c) - 75 == 0)
			{
				a.Text = (string)(object)b;
			}
		}
	}
}
