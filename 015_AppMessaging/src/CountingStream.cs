namespace App.Messaging
{
	/// <summary>A decoding stream that counts the bytes it has taken in (bn).</summary>
	internal interface CountingStream
	{
		long bn();
	}
}
