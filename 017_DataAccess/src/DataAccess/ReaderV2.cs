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
				buffer.Compact();
				buffer.ReadVarInt();
			} catch(System.Exception) {
				throw new ProtocolException(280, (string) (MelmeTro.Formatters.toitalic.DecodeString(991517213, '0', 8)));
			}
			byte[] content = buffer.ReadRemaining();
			// Header flag 16 marks an extra wrapper holding a string that must be skipped; flag 4
			// inside it marks one more nested layer.
			if ((buffer.GetHeader() & 16) == 16) {
				ByteBuffer4 header = new ByteBuffer4(content);
				header.ReadString();
				header.ValidateLength();
				content = buffer.ReadRemaining();
				if ((buffer.GetHeader() & 4) == 4) {
					buffer = new ByteBuffer4(content);
					buffer.Compact();
					buffer.ReadVarInt();
					content = buffer.ReadRemaining();
				}
			}
			// Flag 2 must be set on the innermost buffer, or the data is rejected.
			if ((buffer.GetHeader() & 2) != 2) {
				throw new ProtocolException(280, (string) (ReturnValueCommand.DecodeTableEntry(1079439457, 12, 3, 1L)));
			}

			try {
				// Eight values are read in a fixed order; each is treated as a positive integer,
				// and running short throws.
				PrimaryKey = new BigNumber4(1, content);
				SecondaryKey = new BigNumber4(1, buffer.ReadRemaining());
				EncryptedKey = new BigNumber4(1, buffer.ReadRemaining());
				SignKey = new BigNumber4(1, buffer.ReadRemaining());
				HashKey = new BigNumber4(1, buffer.ReadRemaining());
				TagKey = new BigNumber4(1, buffer.ReadRemaining());
				NonceKey = new BigNumber4(1, buffer.ReadRemaining());
				IvKey = new BigNumber4(1, buffer.ReadRemaining());
			} catch(System.Exception) {
				throw new ProtocolException(280, (string) (MelmeTro.Formatters.toitalic.DecodeString(991517203, '¼', 6)));
			}
			// Key checks and derivation happen only after all fields are filled.
			InitializeKeys(tag);
		}

    }
}
