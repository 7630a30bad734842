namespace App.Messaging
{
	/// <summary>
	/// MD5, computed by Md5Digest2.
	/// </summary>
	internal sealed class Md5Hash : DigestHashAdapter
	{
		public Md5Hash() : base(new Md5Digest2())
		{
		}
	}
}
