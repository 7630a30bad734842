/*
 * Differs from KeccakDigest2 only in its 32-byte digest and 136-byte rate; Copy keeps this
 * subtype.
 */
using App.Messaging;
using System;

namespace App.Messaging
{
	internal sealed class Sha3256Digest2 : KeccakDigest2
	{
		public Sha3256Digest2()
		{
			this.HashSizeBits = 256;
			this.rateBytes = 136;
			try
			{
				this.Reset();
			}
			catch (Exception)
			{
			}
		}

		public override object Copy()
		{
			Sha3256Digest2 copy = new Sha3256Digest2();
			this.CopyTo(copy);
			return copy;
		}
	}
}
