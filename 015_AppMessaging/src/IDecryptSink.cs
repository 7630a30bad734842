namespace App.Messaging
{
	/// <summary>
	/// Receives the content octets of a streamed CMS content as they are decoded.
	/// </summary>
	internal interface IDecryptSink
	{
		void Write(byte[] data, int offset, int count);
	}
}
