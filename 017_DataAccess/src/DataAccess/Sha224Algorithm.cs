using System;
using System.Security.Cryptography;
using DataAccess;

namespace DataAccess
{
	/// <summary>
	/// SHA-224 sized digest over the shared sponge base; RateBytes is the rate in bytes, read by
	/// PaddedHashBase as RateBytes / 8 lanes.
	/// </summary>
	internal sealed class Sha224Algorithm : SpongeHashAlgorithm
	{
		static Sha224Algorithm()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		public Sha224Algorithm()
		{
			HashSizeValue = 224;
			RateBytes = 144;

			try
			{
				// Any failure here is swallowed, so construction never throws.
				MelmeTro.Formatters.toupper.InitializeHash<HashAlgorithm>(this, 141, '\u0089');
			}
			catch (Exception) { }
		}

		public override object CloneState()
		{
			Sha224Algorithm copy = new Sha224Algorithm();
			CopyStateTo(copy);
			return copy;
		}
	}
}
