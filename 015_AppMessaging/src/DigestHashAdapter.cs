namespace App.Messaging
{
	/// <summary>
	/// A HashAlgorithmBase that computes its digest with one of the DigestBase digests, so both
	/// families of hash classes share one implementation of each algorithm.
	/// </summary>
	internal abstract class DigestHashAdapter : HashAlgorithmBase
	{
		private readonly DigestBase digest;

		protected DigestHashAdapter(DigestBase digest)
		{
			this.digest = digest;
			DigestSize = digest.GetHashSize();
		}

		public override void Initialize()
		{
			digest.Reset();
		}

		protected override void HashCore(byte[] data, int offset, int count)
		{
			digest.Transform(data, offset, count, data, offset);
		}

		protected override byte[] HashFinal()
		{
			digest.ProcessBlock(new byte[0], 0, 0);
			byte[] value = (byte[])digest.GetHashValue().Clone();
			digest.Reset();
			return value;
		}
	}
}
