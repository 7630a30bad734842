/*
 * Consumes exactly two input bytes, then sets state zero so parsing ends.
 */
namespace DataAccess
{
    internal sealed class IdleChannel : ChannelBase
    {
        public IdleChannel()
        {
            this.SetState(2);
        }

        public override void ProcessChunk(byte[] data, int index, int length)
        {
            this.SetState(0);
        }
    }
}
