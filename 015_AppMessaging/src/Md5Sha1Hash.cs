namespace App.Messaging
{
	/// <summary>
	/// The MD5 digest followed by the SHA-1 digest (36 bytes), as TLS 1.0 signs, computed by
	/// CombinedDigest.
	/// </summary>
	internal sealed class Md5Sha1Hash : DigestHashAdapter
	{
		public Md5Sha1Hash() : base(new CombinedDigest())
		{
		}
	}
}
