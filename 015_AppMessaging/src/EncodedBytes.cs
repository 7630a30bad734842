namespace App.Messaging;

/// <summary>Result of an encoding: the encoded bytes and the count of extra bytes.</summary>
internal sealed class EncodedBytes
{
	internal byte[] Data;

	internal int ExtraBytes;

	public EncodedBytes()
	{
	}
}
