/*
 * Uses Sha512Hasher with a 224-bit output. Initialize first runs the base reset, then overwrites
 * the eight HashState words with fixed constants. Duplicate builds a new instance and copies state
 * into it, and GetInitializationVector returns an algorithm's IV only under a key check.
 */
using System.Security.Cryptography;
using DataAccess;

namespace DataAccess
{
	internal sealed class Sha512Trunc224Algorithm : Sha512Hasher
	{
		static Sha512Trunc224Algorithm()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		public Sha512Trunc224Algorithm()
		{
			HashSizeValue = 224;
			try
			{
				MelmeTro.Formatters.toupper.InitializeHash<HashAlgorithm>(this, 619, '\u026F');
			}
			catch { }
		}

		public override object Duplicate()
		{
			Sha512Trunc224Algorithm copy = new Sha512Trunc224Algorithm();
			CopyStateTo(copy);
			return copy;
		}

		public override void Initialize()
		{
			base.Initialize();
			// These assignments come after base.Initialize, so they are the values left in
			// HashState[0] through HashState[7].
			HashState[0] = 10105294471447203234UL;
			HashState[1] = 8350123849800275158UL;
			HashState[2] = 2160240930085379202UL;
			HashState[3] = 7466358040605728719UL;
			HashState[4] = 1111592415079452072UL;
			HashState[5] = 8638871050018654530UL;
			HashState[6] = 4583966954114332360UL;
			HashState[7] = 1230299281376055969UL;
		}

		internal static byte[] GetInitializationVector<T0>(T0 algorithm, short key, short seed) where T0 : SymmetricAlgorithm
		{
			// Returns null unless key XOR seed is 94; key 94 with seed 0 returns algorithm.IV.
			if ((key ^ seed) - 94 != 0)
			{
				return null;
			}
			return algorithm.IV;
		}
	}
}
