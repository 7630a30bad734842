/*
 * Bundles a JwsHeader with two ByteBuffer2 buffers so Clear resets all three in one call.
 */
namespace App.Messaging
{
	internal sealed class JweContext
	{
		public void Clear()
		{
			Headers.Reset();
			CompactBuffer.Reset();
			TextBuffer.Reset();
		}

		public JwsHeader Headers = new JwsHeader();

		public ByteBuffer2 CompactBuffer = new ByteBuffer2();

		public ByteBuffer2 TextBuffer = new ByteBuffer2();
	}
}
