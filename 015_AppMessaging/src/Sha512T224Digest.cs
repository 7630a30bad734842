/*
 * A 224-bit variant of Sha512Digest. Reset clears the base counters and flags, then loads its own
 * eight initial words; HashFinal then outputs 28 bytes, which are words 0 to 2 and the upper half
 * of word 3.
 */
using App.Messaging;
using System;

namespace App.Messaging
{
	internal sealed class Sha512T224Digest : Sha512Digest
	{
		public Sha512T224Digest()
		{
			this.HashSizeBits = 224;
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
			Sha512T224Digest copy = new Sha512T224Digest();
			this.CopyTo(copy);
			return copy;
		}

		public override void Reset()
		{
			base.Reset();
			this.state[0] = 10105294471447203234uL;
			this.state[1] = 8350123849800275158uL;
			this.state[2] = 2160240930085379202uL;
			this.state[3] = 7466358040605728719uL;
			this.state[4] = 1111592415079452072uL;
			this.state[5] = 8638871050018654530uL;
			this.state[6] = 4583966954114332360uL;
			this.state[7] = 1230299281376055969uL;
		}
	}
}
