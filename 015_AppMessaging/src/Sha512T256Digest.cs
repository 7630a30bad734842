/*
 * A 256-bit variant of Sha512Digest. Reset clears the base counters and flags, then loads its own
 * eight initial words; HashFinal then outputs 32 bytes, the first four state words.
 */
using App.Messaging;
using System;

namespace App.Messaging
{
	internal sealed class Sha512T256Digest : Sha512Digest
	{
		public Sha512T256Digest()
		{
			this.HashSizeBits = 256;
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
			// Creating the same subtype means the copied state sits in an object whose Reset and
			// output length match.
			Sha512T256Digest copy = new Sha512T256Digest();
			this.CopyTo(copy);
			return copy;
		}

		public override void Reset()
		{
			base.Reset();
			this.state[0] = 2463787394917988140uL;
			this.state[1] = 11481187982095705282uL;
			this.state[2] = 2563595384472711505uL;
			this.state[3] = 10824532655140301501uL;
			this.state[4] = 10819967247969091555uL;
			this.state[5] = 13717434660681038226uL;
			this.state[6] = 3098927326965381290uL;
			this.state[7] = 1060366662362279074uL;
		}
	}
}
