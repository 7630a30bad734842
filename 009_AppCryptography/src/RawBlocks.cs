/*
 * Three block types that differ only in the F value their constructor sets and in which writer
 * method Write calls: RawBlock and TailBlock use v, UnsignedBlock uses u.
 */
namespace App.Cryptography
{
    internal class RawBlock : BlockBase
        {
            public RawBlock()
            {
                F = 2;
            }
            public override void Write(IBlockWriter writer)
            {
                writer.v(M, F);
            }
        }
    internal sealed class TailBlock : BlockBase
        {
            public TailBlock()
            {
                F = 12;
            }
            public override void Write(IBlockWriter writer)
            {
                writer.v(M, F);
            }
        }
    internal class UnsignedBlock : BlockBase
        {
            public UnsignedBlock()
            {
                F = 3;
            }

            public UnsignedBlock(byte[] buffer)
            {
                F = 3;
                // Keeps a reference to the caller's array rather than a copy of it.
                M = buffer;
            }

            public override void Write(IBlockWriter writer)
            {
                writer.u(M, F);
            }
        }
}
