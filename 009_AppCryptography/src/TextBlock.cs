/*
 * Text-carrying block: Write passes Text through TextCodec.AP to the writer's v, and Restore
 * rebuilds Text from M with TextCodec.AT, then copies b into F.
 */
namespace App.Cryptography
{
    internal sealed class TextBlock : BlockBase
        {
            internal string Text = "";

            public TextBlock()
            {
                F = 23;
                y(false);
            }

            public override void Write(IBlockWriter writer)
            {
                writer.v(TextCodec.AP(Text), F);
            }

            protected internal override void Restore()
            {
                Text = TextCodec.AT(M);
                F = b;
            }
        }
}
