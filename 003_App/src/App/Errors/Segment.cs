/*
 * Holds a kind number and a byte payload, read from a PacketReader as kind, length and payload,
 * and written back to bytes in that same order.
 */
using System;

namespace App.Errors {
    internal sealed class Segment
    {
        public Int32 Kind = 0;
        public Byte[] Payload = PacketDefaults.k;

        internal Segment(PacketReader reader) {
            Kind = reader.L();
            Int32 length = reader.L();
            Payload = reader.eP(length);
        }

        public Segment() {
            Kind = 0;
        }

        public Segment(Int32 kind, Byte[] payload) {
            Kind = kind;
            Payload = payload;
        }

        public Byte[] ToBytes() {
            var writer = new PacketWriter();
            writer.Z(Kind);
            // A null payload is written like an empty one, with length zero and no bytes after it.
            Int32 length = Payload == null ? 0 : Payload.Length;
            writer.Z(length);
            if (length > 0) writer.k(Payload);

            return writer.j();
        }
    }
}
