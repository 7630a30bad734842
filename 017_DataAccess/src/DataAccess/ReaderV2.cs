using System;
using MelmeTro.core;

namespace DataAccess
{
    internal sealed class ReaderV2: KeyedCodecBase 
    {

        static ReaderV2()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }

        public ReaderV2(byte[] data, string tag)
        {
			ByteBuffer4 buffer = new ByteBuffer4(data);
			// A leading wrapper and a variable-length integer are consumed before the key data;
			// failure means the input is malformed.
			try {
				buffer.ReadHeader();
				buffer.ReadInteger();
			} catch(System.Exception) {
				throw new ProtocolException(280, (string) (MelmeTro.Formatters.toitalic.DecodeString(991517213, '0', 8)));
			}
			byte[] content = buffer.ReadBytes();
			// Header flag 16 marks an extra wrapper holding a string that must be skipped; flag 4
			// inside it marks one more nested layer.
			if ((buffer.GetTag() & 16) == 16) {
				ByteBuffer4 header = new ByteBuffer4(content);
				header.ReadString();
				header.ReadNull();
				content = buffer.ReadBytes();
				if ((buffer.GetTag() & 4) == 4) {
					buffer = new ByteBuffer4(content);
					buffer.ReadHeader();
					buffer.ReadInteger();
					content = buffer.ReadBytes();
				}
			}
			// Flag 2 must be set on the innermost buffer, or the data is rejected.
			if ((buffer.GetTag() & 2) != 2) {
				throw new ProtocolException(280, (string) (ReturnValueCommand.DecodeTableEntry(1079439457, 12, 3, 1L)));
			}

			try {
				// Eight values are read in a fixed order; each is treated as a positive integer,
				// and running short throws.
				PrimaryKey = new BigNumber4(1, content);
				SecondaryKey = new BigNumber4(1, buffer.ReadBytes());
				EncryptedKey = new BigNumber4(1, buffer.ReadBytes());
				SignKey = new BigNumber4(1, buffer.ReadBytes());
				HashKey = new BigNumber4(1, buffer.ReadBytes());
				TagKey = new BigNumber4(1, buffer.ReadBytes());
				NonceKey = new BigNumber4(1, buffer.ReadBytes());
				IvKey = new BigNumber4(1, buffer.ReadBytes());
			} catch(System.Exception) {
				throw new ProtocolException(280, (string) (MelmeTro.Formatters.toitalic.DecodeString(991517203, '¼', 6)));
			}
			// Key checks and derivation happen only after all fields are filled.
			InitializeKeys(tag);
		}

    }
}
