/*
 * Differs from KeccakDigest2 only in its 48-byte digest and 104-byte rate; Copy keeps this
 * subtype.
 */
using App.Messaging;
using System;

namespace App.Messaging
{
	internal sealed class Sha3384Digest2 : KeccakDigest2
	{
		public Sha3384Digest2()
		{
			this.HashSizeBits = 384;
			this.rateBytes = 104;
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
			Sha3384Digest2 copy = new Sha3384Digest2();
			this.CopyTo(copy);
			return copy;
		}
	}
}
