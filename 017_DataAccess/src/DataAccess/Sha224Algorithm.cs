/*
 * Fixes a 224-bit digest with dgw 144 on the shared base, and clones by passing a fresh instance
 * to ႠႥ.
 */
using System;
using System.Security.Cryptography;
using DataAccess;

namespace DataAccess
{
	internal sealed class Sha224Algorithm : ShaFamilyBase
	{
		static Sha224Algorithm()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		public Sha224Algorithm()
		{
			HashSizeValue = 224;
			dgw = 144;

			try
			{
				// Any exception here is swallowed, so construction still succeeds.
				MelmeTro.Formatters.toupper.Ⴍ<HashAlgorithm>(this, 141, '\u0089');
			}
			catch (Exception) { }
		}

		public override object Clone()
		{
			Sha224Algorithm copy = new Sha224Algorithm();
			ႠႥ(copy);
			return copy;
		}
	}
}
