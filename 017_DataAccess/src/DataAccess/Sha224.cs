/*
 * Reuses the parent's block processing and padding, changing only the starting state and a 224-bit
 * size, so HashFinal emits 28 bytes.
 */
namespace DataAccess
{
	internal sealed class Sha224 : Sha256
	{
		public Sha224()
		{
			base.HashSizeValue = 224;
		}

		public override object Clone()
		{
			Sha224 target = new Sha224();
			this.CopyStateTo(target);
			return target;
		}

		public override void Initialize()
		{
			// The base call resets the counters, then the state words are replaced.
			base.Initialize();
			this.HashState[0] = 3238371032U;
			this.HashState[1] = 914150663U;
			this.HashState[2] = 812702999U;
			this.HashState[3] = 4144912697U;
			this.HashState[4] = 4290775857U;
			this.HashState[5] = 1750603025U;
			this.HashState[6] = 1694076839U;
			this.HashState[7] = 3204075428U;
		}
	}
}
