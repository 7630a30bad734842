/*
 * Serializes an id and a status cut down to one byte inside the base message's bytes, passing 2 to
 * base.Q.
 */
namespace Aggregates
{
    internal sealed class StatusMessage : MessageBase
    {
        public override byte[] Serialize()
        {
            PacketBuffer a = new PacketBuffer();
            a.Hx(this.id);
            a.Hu((byte)this.status);
            base.Q(2);
            this.m(a.b());
            return base.Serialize();
        }

        public override void Deserialize(byte[] a)
        {
            base.Deserialize(a);
            PacketBuffer f = new PacketBuffer(base.Q());
            this.id = f.P();
            // Masking with 255 matches the byte cast on write, so the restored status stays within
            // 0..255, e.g. 300 comes back as 44.
            this.status = f.s() & 255;
        }

        private int id = 0;

        private int status = 0;
    }
}
