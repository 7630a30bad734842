/*
 * Carries one 32-bit cursor position as a packet of kind 8. The position starts at 0. Serialize
 * writes it as the whole payload. Deserialize reads it back once the base class has parsed the
 * packet.
 */
namespace DataAccess
{
    internal sealed class CursorSerializer : PayloadState
    {
        private NetworkUtilities.ParseState cursor = default(NetworkUtilities.ParseState);
        public void SetPosition(int position)
        {
            CursorSerializer self = this;
            int value = position;
            self.cursor.Value = value;
        }
        public int GetPosition()
        {
            int position = this.cursor.Value;
            return position;
        }
        public override byte[] Serialize()
        {
            ByteBuffer3 buffer = new ByteBuffer3();
            // The payload is exactly this one Int32, which Deserialize reads back with ReadInt32.
            buffer.WriteInt32(this.cursor.Value);
            this.SetKind(8);
            SetPayload(buffer.ToArray());
            return base.Serialize();
        }
        public override void Deserialize(byte[] data)
        {
            // The base must parse first so that GetPayload returns this packet's payload.
            base.Deserialize(data);
            object buffer = new ByteBuffer3(this.GetPayload());
            CursorSerializer self = this;
            int value = ((ByteBuffer3)buffer).ReadInt32();
            self.cursor.Value = value;
        }
        public CursorSerializer()
        {
            int initial = 0;
            this.cursor.Value = initial;
        }
    }
}
