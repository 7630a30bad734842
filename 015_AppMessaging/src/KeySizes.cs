namespace App.Messaging
{
	/// <summary>
	/// A range of legal sizes in bits: from the minimum to the maximum in steps of the skip size,
	/// in the manner of System.Security.Cryptography.KeySizes. The cipher classes read it under
	/// short names: x()/k the minimum, F()/S the maximum, i()/b the step.
	/// </summary>
	internal sealed class KeySizes
	{
		internal int k;
		internal int S;
		internal int b;

		public KeySizes(int minSize, int maxSize, int skipSize)
		{
			k = minSize;
			S = maxSize;
			b = skipSize;
		}

		public int MinSize
		{
			get { return k; }
		}

		public int MaxSize
		{
			get { return S; }
		}

		public int SkipSize
		{
			get { return b; }
		}

		public int x()
		{
			return k;
		}

		public int F()
		{
			return S;
		}

		public int i()
		{
			return b;
		}
	}
}
