/*
 * Static helpers that draw as many keystream bytes as data holds and XOR them into data in place.
 * The in-place variant makes the same call, so both advance the stream by the same amount.
 */
namespace App.Messaging
{
    internal sealed class Rc4Transform : Rc4Algorithm
    {
        internal static void XorWithKeyStream(byte[] data, Rc4KeyStream keyStream)
        {
            byte[] stream = new byte[data.Length];
            keyStream.GetBytes(stream);
            for (int index = 0; index < data.Length; index++)
            {
                data[index] ^= stream[index];
            }
        }

        internal static void XorWithKeyStreamInPlace(byte[] data, Rc4KeyStream keyStream)
        {
            XorWithKeyStream(data, keyStream);
        }
    }
}
