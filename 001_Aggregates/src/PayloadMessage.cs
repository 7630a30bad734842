/*
 * Round-trips an id, a type and an optional payload through a PacketBuffer nested inside the base
 * message's bytes, so both methods must keep the same field order.
 */
namespace Aggregates
{
    internal sealed class PayloadMessage : MessageBase
    {
        public override byte[] Serialize()
        {
            PacketBuffer a = new PacketBuffer();
            a.Hx(this.id);
            a.Hx(this.type);
            // A null payload adds nothing after the two int fields.
            if (this.payload != null)
            {
                a.HJ(this.payload);
            }
            base.Q(7);
            this.m(a.b());
            return base.Serialize();
        }

        public override void Deserialize(byte[] a)
        {
            base.Deserialize(a);
            PacketBuffer f = new PacketBuffer(base.Q());
            this.id = f.P();
            this.type = f.P();
            // The payload is read only when f.t() is positive, mirroring the optional write.
            bool flag = f.t() > 0;
            if (flag)
            {
                this.payload = f.U();
            }
        }

        private int id = 0;

        private int type = 0;

        private byte[] payload = null;
    }
}
