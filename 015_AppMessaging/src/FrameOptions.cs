/*
 * Holds a single public Enabled switch with no behavior of its own.
 */
namespace App.Messaging
{
	internal sealed class FrameOptions
	{

		public bool Enabled;
	}

}
