/*
 * Byte-buffer blocks whose Write passes M and a constructor-fixed F to the writer's v method.
 */
namespace App.Cryptography
{
    internal class BytesBlock : BlockBase
        {
            public BytesBlock()
            {
                F = 4;
            }

            public BytesBlock(byte[] buffer)
            {
                F = 4;
                M = buffer;
            }

            public override void Write(IBlockWriter writer)
            {
                writer.v(M, F);
            }
        }
    internal sealed class ExtendedBytesBlock : BytesBlock
        {
            public ExtendedBytesBlock()
            {
                // Runs after the base constructor's F = 4, so 22 wins; Write is inherited
                // unchanged.
                F = 22;
            }
        }
}
