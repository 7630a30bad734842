namespace App.Messaging
{
	/// <summary>
	/// A range of legal sizes in bits: from the minimum to the maximum in steps of the skip size,
	/// in the manner of System.Security.Cryptography.KeySizes. The cipher classes read it through
	/// MinSize/minimum, MaxSize/maximum and SkipSize/step.
	/// </summary>
	internal sealed class KeySizes
	{
		internal int minimum;
		internal int maximum;
		internal int step;

		public KeySizes(int minSize, int maxSize, int skipSize)
		{
			minimum = minSize;
			maximum = maxSize;
			step = skipSize;
		}

		public int MinSize
		{
			get { return minimum; }
		}

		public int MaxSize
		{
			get { return maximum; }
		}

		public int SkipSize
		{
			get { return step; }
		}
	}
}
