/*
 * Skips two bytes: it requests two, and completes once OnData receives them.
 */
namespace App.Messaging
{
	internal sealed class FixedSkipDecoder : StateDecoder
	{
		public FixedSkipDecoder()
		{
			this.SetRemaining(2);
		}
		public override void OnData(byte[] data, int offset, int count)
		{
			this.SetRemaining(0);
		}
	}
}
