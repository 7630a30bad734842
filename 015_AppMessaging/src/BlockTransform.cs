/*
 * Declares an abstract transform from a byte array and length to bytes.
 */
namespace App.Messaging
{
	internal abstract class BlockTransform
	{
		public abstract byte[] Transform(byte[] data, int length);
	}
}
