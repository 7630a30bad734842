/*
 * Carries a list of result rows inside a payload packet. Serialize wraps the stored raw bytes,
 * sets kind 9 and defers to the base packet; Deserialize keeps the remaining payload bytes and
 * parses them into rows, using the base state's count and the writer source's format.
 */
namespace DataAccess
{
    using System.Text;
    using System.Collections;
    internal sealed class ArrayListSerializer : PayloadState
    {
        private byte[] rawData = default(byte[]);
        private PacketWriter writer = default(PacketWriter);
        private QueryEvaluationResult2.TipCache cache = default(QueryEvaluationResult2.TipCache);
        /// <summary>
        /// Before any Deserialize this returns the empty list set by the constructor; afterwards it
        /// is null when the parsed rows are not an ItemList.
        /// </summary>
        public ItemList GetList()
        {
            ArrayList list = cache.Tips;
            return (ItemList)list;
        }
        public bool HasFlagFour()
        {
            // Tests bit value 4 alone, so flags 6 give 6 & 4 = 4, true.
            bool result = (this.GetFlags() & 4) == 4;
            return result;
        }
        public ArrayListSerializer(PacketWriter packetWriter)
        {
            rawData = null;
            cache.Tips = new ItemList();
            writer = null;
            writer = packetWriter;
        }
        public override byte[] Serialize()
        {
            ByteBuffer3 buffer = new ByteBuffer3();
            buffer.WriteBytes(rawData);
            this.SetKind(9);
            SetPayload(buffer.ToArray());
            byte[] result = base.Serialize();
            return result;
        }
        public override void Deserialize(byte[] data)
        {
            base.Deserialize(data);
            object buffer = new ByteBuffer3(this.GetPayload());
            rawData = ((ByteBuffer3)buffer).ReadRemaining();
            ArrayListSerializer self = this;
            // This needs base.Deserialize to have run first, because GetPayload and GetCount read
            // the state it fills, and it needs a non-null writer.
            object rows = WirePacket.ParseResultRows(rawData, 0, this.GetCount(), writer.GetSource().GetFormat());
            self.cache.Tips = rows as ItemList;
        }
        internal static Encoding ResolveEncoding(int codePage, char key, int check)
        {
            // For key 'a' (97) and check 13, 97 ^ 13 = 108, so the encoding is returned.
            if ((check ^ key) - 108 == 0)
                return Encoding.GetEncoding(codePage);
            return null;
        }

        internal static System.Text.StringBuilder Remove<T0>(T0 builder, int startIndex, int length, char key1, int key2) where T0 : class
        {
            // Throws an invalid cast at runtime when builder is not a StringBuilder.
            return ((System.Text.StringBuilder)(object)builder).Remove(startIndex, length);
        }
    }
}
