using System;
using MelmeTro.core;

namespace DataAccess
{
    internal sealed class ReaderV1: KeyedCodecBase 
    {
        static ReaderV1()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }

        public ReaderV1(byte[] data, string tag)
        {
            // Unlike the other reader, no variable-length integer precedes the content.
            ByteBuffer4 buffer = new ByteBuffer4(data);
            byte[] content = null;
            try {
                buffer.ReadHeader();
                content = buffer.ReadBytes();
            } catch(System.Exception) {
                throw new ProtocolException(280, (string) (MelmeTro.Formatters.toitalic.DecodeString(991517213, 'å', 8)));
            }
            // Header flag 16 marks a string wrapper to skip before the key content.
            if ((buffer.GetTag() & 16) == 16) {
                ByteBuffer4 header = new ByteBuffer4(content);
                header.ReadString();
                header.ReadNull();
                content = buffer.ReadBytes();
            }
            // With both flags 1 and 2 set, the first content byte is an unused-bits count and the
            // rest is parsed as a nested buffer.
            if ((buffer.GetTag() & 3) == 3) {
                int unusedBits = content[0];
                buffer = new ByteBuffer4(ByteConverter.SliceBytes(content, 1, content.Length - 1));
                buffer.ReadHeader();
                content = buffer.ReadBytes();
            }
            if ((buffer.GetTag() & 2) != 2) {
                throw new ProtocolException(280, (string) (ReturnValueCommand.DecodeTableEntry(1079439462, 24, 4, 6L)));
            }
            // Only two values are read, so InitializeKeys can build just the Footer here.
            try {
                PrimaryKey = new BigNumber4(1, content);
                SecondaryKey = new BigNumber4(1, buffer.ReadBytes());
            } catch(System.Exception) {
                throw new ProtocolException(280, (string) (MelmeTro.Formatters.toitalic.DecodeString(991517203, '\u000E', 6)));
            }
            InitializeKeys(tag);
        }

        internal static unsafe void* GetPointer(System.IntPtr pointer, char key1, int key2)
        {
            return pointer.ToPointer();
        }
    }
}
