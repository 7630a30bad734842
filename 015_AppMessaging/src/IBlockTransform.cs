namespace App.Messaging
{
	/// <summary>
	/// The transform of an authenticated (AEAD) cipher.
	/// </summary>
	internal interface IBlockTransform : IBlockCodec
	{
	}
}
