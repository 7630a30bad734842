/*
 * Expands a secret and a seed into a requested number of pseudo-random bytes. Three entry points
 * pass a different keyed-hash object to ExpandHash. ExpandHash chains keyed hashes of the seed and
 * then hashes each chain value with the seed appended. DecryptWithMac splits the secret into two
 * slices, expands each with a different keyed hash and XORs the two outputs. DeriveKey builds its
 * output from rounds of an inner and an outer hash over a repeated label byte, the secret and the
 * seed.
 */
using System;
using System.Security.Cryptography;

namespace DataAccess
{
	internal sealed class PbkdfHelper
	{
		public static byte[] EncryptBlocks(byte[] secret, byte[] seed, int length)
		{
			return ExpandHash(new KeyedHashVariantE(secret), seed, length) as byte[];
		}

		public static byte[] DecryptBlocks(byte[] secret, byte[] seed, int length)
		{
			return (byte[])ExpandHash(new KeyedHashVariantF(secret), seed, length);
		}

		public static byte[] DecryptWithMac(byte[] secret, byte[] seed, int length)
		{
			int secretLength = secret.Length;
			// The first slice is taken from the front of the secret and the second from the back,
			// so if half exceeds secretLength / 2 the two slices share the middle bytes.
			int half = (int)CacheExpiryScheduler.RoundValue(secretLength / 2d, 982, 'Ύ');
			byte[] firstHalf = new byte[half];
			byte[] secondHalf = new byte[half];
			TimeHelper.CopyBlock(secret, 0, firstHalf, 0, half);
			TimeHelper.CopyBlock(secret, secretLength - half, secondHalf, 0, half);
			byte[] firstOutput = ExpandHash(new HmacKeyedHash(firstHalf), seed, length);
			byte[] secondOutput = ExpandHash(new KeyedHashVariantC(secondHalf), seed, length);
			// Both expansions are asked for length bytes, so XORing over firstOutput's length
			// covers every byte of both.
			byte[] result = new byte[firstOutput.Length];
			for (int i = 0; i < result.Length; i++)
			{
				result[i] = (byte)(firstOutput[i] ^ secondOutput[i]);
			}
			return result;
		}

		public static byte[] DeriveKey(byte[] secret, byte[] seed, int length)
		{
			HashAlgorithm outerHash = (HashAlgorithm)ResultListBase.CreateHasher<string>(ReturnValueCommand.DecodeTableEntry(1079458859, 13, 6, 14L), 928, 'ϼ');
			HashAlgorithm innerHash = (HashAlgorithm)ResultListBase.CreateHasher<string>(ReturnValueCommand.DecodeTableEntry(1079448491, 18, 8, 4L), 271, 'œ');
			// 65 is 'A'. Each round writes the next letter round times, so the prefixes are A, BB,
			// CCC and so on.
			byte label = 65;
			byte[] result = new byte[length];
			// Round k writes k label bytes here, so the output can use at most 100 rounds before
			// indexing past this array.
			byte[] prefix = new byte[100];
			int round = 1;
			int remaining = result.Length;
			int offset = 0;
			while (remaining > 0)
			{
				for (int k = 0; k < round; k++)
				{
					prefix[k] = label;
				}
				MelmeTro.Formatters.toupper.InitializeHash<HashAlgorithm>(innerHash, 710, '˂');
				// The inner hash is given the label prefix, the secret and the seed in that order.
				// The outer hash is then given the secret and the inner result.
				PushPatternMocker.TransformHashBlock<HashAlgorithm>(innerHash, prefix, 0, round, prefix, 0, '\u009F', 161);
				PushPatternMocker.TransformHashBlock<HashAlgorithm>(innerHash, secret, 0, secret.Length, secret, 0, 'Λ', 933);
				execmodel.VariableRange.ComputeHashBytes<HashAlgorithm>(innerHash, seed, 0, seed.Length, 792, 775);
				byte[] innerResult = CryptoHelper.ComputeHash(innerHash);
				MelmeTro.Formatters.toupper.InitializeHash<HashAlgorithm>(outerHash, 756, '˰');
				PushPatternMocker.TransformHashBlock<HashAlgorithm>(outerHash, secret, 0, secret.Length, secret, 0, 'Ǌ', 500);
				execmodel.VariableRange.ComputeHashBytes<HashAlgorithm>(outerHash, innerResult, 0, innerResult.Length, 725, 714);
				byte[] block = CryptoHelper.ComputeHash(outerHash);
				// Worked example with 20-byte blocks and length 50: copy 20 at 0, then 20 at 20,
				// then Math.Min(20, 10) = 10 at 40. Remaining drops to -10 and the loop stops.
				TimeHelper.CopyBlock(block, 0, result, offset, Math.Min(block.Length, remaining));
				remaining -= block.Length;
				offset += block.Length;
				round++;
				label += 1;
			}
			return result;
		}

		private static byte[] ExpandHash(KeyedHashAlgorithmBase hmac, byte[] seed, int length)
		{
			byte[] result = new byte[length];
			// chain starts as the seed. After each pass it becomes the keyed hash of its previous
			// value.
			byte[] chain = seed;
			int hashSize = MelmeTro.Formatters.lfind.GetHashSize<HashAlgorithm>(hmac, 'ΰ', 'ΰ') / 8;
			byte[] buffer = new byte[hashSize + seed.Length];
			// The seed is copied once behind a hashSize-byte prefix. Each pass overwrites only
			// that prefix with the new chain value, so the buffer holds the chain value followed
			// by the seed.
			TimeHelper.CopyBlock(seed, 0, buffer, hashSize, seed.Length);
			int remaining = length;
			int offset = 0;
			while (remaining > 0)
			{
				byte[] next = (byte[])BlockEncoder.Combine<Array>(MelmeTro.Formatters.md5hash.ComputeHash<HashAlgorithm>(hmac, chain, 619, 571), 512, 578);
				TimeHelper.CopyBlock(next, 0, buffer, 0, next.Length);
				byte[] block = (byte[])BlockEncoder.Combine<Array>(MelmeTro.Formatters.md5hash.ComputeHash<HashAlgorithm>(hmac, buffer, 596, 516), 926, 988);
				// count bytes of the block are copied, and the loop ends once remaining is no
				// longer positive.
				int count = TableBuilder.ComputeSlot(block.Length, remaining, 994, '\u0383');
				TimeHelper.CopyBlock(block, 0, result, offset, count);
				offset += count;
				remaining -= count;
				chain = next;
			}
			return result;
		}
	}
}
