namespace App.Messaging
{
	/// <summary>
	/// A range of legal key (or block, or tag) sizes in bits: from the minimum to the maximum in
	/// steps of the skip size. k, S and b (x(), F() and i()) are the minimum, maximum and skip.
	/// </summary>
	internal sealed class KeySizes
	{
		private int minSize;
		private int maxSize;
		private int skipSize;

		public KeySizes(int minSize, int maxSize, int skipSize)
		{
			this.minSize = minSize;
			this.maxSize = maxSize;
			this.skipSize = skipSize;
		}

		public int MinSize
		{
			get { return minSize; }
		}

		public int MaxSize
		{
			get { return maxSize; }
		}

		public int SkipSize
		{
			get { return skipSize; }
		}

		public int k
		{
			get { return minSize; }
		}

		public int S
		{
			get { return maxSize; }
		}

		public int b
		{
			get { return skipSize; }
		}

		public int x()
		{
			return minSize;
		}

		public int F()
		{
			return maxSize;
		}

		public int i()
		{
			return skipSize;
		}
	}
}
