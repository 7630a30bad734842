/*
 * Declares an abstract contract that turns an input byte array and count into bytes.
 */
namespace App.Messaging {


    using static StringUtil2;

    internal abstract class ByteTransform {
        protected ByteTransform() { }

        public abstract byte[] Transform(byte[] input, int count);
    }
}
