/*
 * Sets PaddedHashBase to a 256-bit digest with a 168-byte rate and blockSize 128. It also holds a
 * guarded character search and a plain field struct.
 */
using System;
using System.Runtime.InteropServices;
using DataAccess;

namespace DataAccess
{
	internal sealed class Sha256Variant : PaddedHashBase
	{
		static Sha256Variant()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		public Sha256Variant()
		{
			HashSizeValue = 256;
			RateBytes = 168;
			blockSize = 128;
		}

		internal static int IndexOfChar<T0>(T0 text, char value, int seed, short key) where T0 : class
		{
			// The search runs only when seed XOR key is 118, for example seed 118 with key 0, and
			// text must then be a string or the cast throws. Otherwise seed is returned unchanged.
			if ((seed ^ key) - 118 != 0)
			{
				return seed;
			}
			return ((string)(object)text).IndexOf(value);
		}

		[StructLayout(LayoutKind.Auto)]
		internal struct WorkState
		{
			internal bool Closing;

			internal byte[] Buffer;

			internal bool Enabled;

			internal int Timeout;

			internal int RetryCount;

			internal nsoftware.core.IIpdaemonEvents Events;
		}
	}
}
