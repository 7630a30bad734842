/*
 * Differs from KeccakDigest2 only in its 28-byte digest and 144-byte rate; Copy keeps this
 * subtype.
 */
using App.Messaging;
using System;

namespace App.Messaging
{
	internal sealed class Sha3224Digest2 : KeccakDigest2
	{
		public Sha3224Digest2()
		{
			this.HashSizeBits = 224;
			this.rateBytes = 144;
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
			Sha3224Digest2 copy = new Sha3224Digest2();
			this.CopyTo(copy);
			return copy;
		}
	}
}
