namespace App.Messaging
{
	/// <summary>
	/// RIPEMD-160, computed by Hasher160.
	/// </summary>
	internal sealed class RipeMd160Hash : DigestHashAdapter
	{
		public RipeMd160Hash() : base(new Hasher160())
		{
		}
	}
}
