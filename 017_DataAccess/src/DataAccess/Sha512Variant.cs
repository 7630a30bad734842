/*
 * Sets PaddedHashBase to a 512-bit digest with a 136-byte rate and blockSize 256, plus two guarded
 * helpers.
 */
using System;
using DataAccess;

namespace DataAccess
{
	internal sealed class Sha512Variant : PaddedHashBase
	{
		static Sha512Variant()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		public Sha512Variant()
		{
			HashSizeValue = 512;
			RateBytes = 136;
			blockSize = 256;
		}

		internal static void SetUriScheme<T0, T1>(T1 builder, T0 scheme, int seed, char key) where T0 : class where T1 : UriBuilder
		{
			// The scheme is assigned only when key XOR seed is 94; otherwise builder is left
			// unchanged.
			if ((key ^ seed) - 94 == 0)
			{
				builder.Scheme = (string)(object)scheme;
			}
		}

		internal static int ComputeRectSpan(ref System.Drawing.Rectangle rect, int value, short key)
		{
			// With value 0, key 85 returns rect.X, key 86 returns rect.Right, and any other result
			// returns value.
			switch ((key ^ value) - 85)
			{
				case 0:
					return rect.X;
				case 1:
					return rect.Right;
				default:
					return value;
			}
		}
	}
}
