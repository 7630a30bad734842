namespace App.Messaging
{
	/// <summary>A decoding stream that counts the bytes it has taken in (GetBytesRead).</summary>
	internal interface CountingStream
	{
		long GetBytesRead();
	}
}
