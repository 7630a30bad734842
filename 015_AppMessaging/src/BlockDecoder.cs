/*
 * Byte stream over a BitReader: each ReadByte returns the next 8 bits, and when the reader is at
 * its end it first calls FinishQuietly on the owning BlockInflaterStream.
 */
namespace App.Messaging {
    internal sealed class BlockDecoder : ByteStream2 {
        private BitReader bitReader;
        private BlockInflaterStream inflater;

        public BlockDecoder(BitReader reader,BlockInflaterStream owner) {
            bitReader = reader;
            inflater = owner;
        }

        public override int ReadByte() {
            if (bitReader.IsAtEnd()) {
                inflater.FinishQuietly();
            }
            return bitReader.ReadBits(8);
        }
    }
}
