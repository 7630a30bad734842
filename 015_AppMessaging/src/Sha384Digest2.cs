/*
 * A 384-bit variant of Sha512Digest. Reset runs the base reset to clear counters and flags, then
 * loads its own eight initial words, and HashSizeBits 384 makes HashFinal output only the first 48
 * bytes, which are six state words.
 */
using App.Messaging;
using System;

namespace App.Messaging
{
	internal sealed class Sha384Digest2 : Sha512Digest
	{
		public Sha384Digest2()
		{
			this.HashSizeBits = 384;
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
			Sha384Digest2 copy = new Sha384Digest2();
			this.CopyTo(copy);
			return copy;
		}

		public override void Reset()
		{
			base.Reset();
			this.state[0] = 14680500436340154072uL;
			this.state[1] = 7105036623409894663uL;
			this.state[2] = 10473403895298186519uL;
			this.state[3] = 1526699215303891257uL;
			this.state[4] = 7436329637833083697uL;
			this.state[5] = 10282925794625328401uL;
			this.state[6] = 15784041429090275239uL;
			this.state[7] = 5167115440072839076uL;
		}
	}
}
