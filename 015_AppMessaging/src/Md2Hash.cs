namespace App.Messaging
{
	/// <summary>
	/// MD2 (RFC 1319), computed by Md2Digest.
	/// </summary>
	internal sealed class Md2Hash : DigestHashAdapter
	{
		public Md2Hash() : base(new Md2Digest())
		{
		}
	}
}
