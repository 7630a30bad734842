/*
 * Sets up the shared sponge for a 384-bit digest with a 104-byte rate, swallowing any exception
 * from the extra initialization call. CloneState copies state into a new instance.
 */
using System;
using System.Drawing;
using System.IO;
using System.Security.Cryptography;
using DataAccess;

namespace DataAccess
{
	internal sealed class Sha384Algorithm : SpongeHashAlgorithm
	{
		static Sha384Algorithm()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		public Sha384Algorithm()
		{
			HashSizeValue = 384;
			RateBytes = 104;

			try
			{
				MelmeTro.Formatters.toupper.InitializeHash<HashAlgorithm>(this, 534, '\u0212');
			}
			catch (Exception) { }
		}

		public override object CloneState()
		{
			Sha384Algorithm copy = new Sha384Algorithm();
			CopyStateTo(copy);
			return copy;
		}

		internal static Image ReadImage<T0>(T0 stream, short key, int seed) where T0 : Stream
		{
			// Returns null unless key XOR seed is 51, for example key 51 with seed 0. Only then is
			// the stream decoded by Image.FromStream.
			if ((key ^ seed) - 51 != 0)
			{
				return null;
			}
			return Image.FromStream(stream);
		}

		internal sealed class ConnectionHolder
		{
			internal System.Data.Common.DbConnection Connection;
		}
	}
}
