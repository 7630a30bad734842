/*
 * Packs two integers and three optional byte arrays into one byte array through a PacketWriter, in
 * a fixed order where each array follows its own length.
 */
using System;

namespace App.Errors
{
    internal sealed class Record
    {
        public Int32 Version = 0;
        public Int32 Flags = 0;
        public Byte[] NameBytes = null;
        public Byte[] ValueBytes = null;
        public Byte[] ExtraBytes = null;

        public Byte[] Serialize() {
            var writer = new PacketWriter();
            writer.ec(Version);
            // A null array is written like an empty one, with length zero and no bytes after it,
            // so the output cannot tell the two apart.
            Int32 nameLength = NameBytes == null ? 0 : NameBytes.Length;
            writer.ec(nameLength);
            if (nameLength > 0) writer.k(NameBytes);
            writer.ec(Flags);
            Int32 valueLength = ValueBytes == null ? 0 : ValueBytes.Length;
            writer.ec(valueLength);
            if (valueLength > 0) writer.k(ValueBytes);
            Int32 extraLength = ExtraBytes == null ? 0 : ExtraBytes.Length;
            writer.ec(extraLength);
            if (extraLength > 0) writer.k(ExtraBytes);

            return writer.j();
        }
    }
}
