/*
 * Frames outgoing records and parses length-prefixed lists for the channel session.
 * WriteLoginPacket reads a header (type byte, 16-bit version, 16-bit length) and a payload from
 * the input buffer, encrypts the payload with the session's read cipher, and prefixes it with a
 * header from CreateBuffer. WriteChunk then copies the record to whichever of outputBuffer2 and
 * Channel is set. ReadRecord and ReadValues parse length-prefixed lists of fixed-width integers or
 * key/length/bytes entries into JavaVector collections and return the number of bytes they
 * consumed. Each encrypted write takes one sequence number from the read cipher, so records must
 * be written in the order they are produced.
 */
using MelmeTro.core.j2cs;


namespace DataAccess {
	internal sealed partial class ChannelSession4 : ChannelBase2 {

	   /// <summary>
	   /// Consumes exactly one header and its payload from input. When IsReady is set, the type and
	   /// version sent in the header are replaced by fixed values, and the original type, kept in
	   /// innerType, is appended to the plaintext in the block-mode branch.
	   /// </summary>
	   private void WriteLoginPacket(BinaryBuffer input) {
            byte contentType = input.ReadByte();
            byte innerType = contentType;
            short version = input.ReadInt16();

            if (IsReady) {
                version = (short)0x301;
                contentType = (byte)0x17;
            }

            int length = input.ReadInt16();
            BinaryBuffer plain = new BinaryBuffer();
            int blockSize = session.ReadCipher.Cipher.GetBlockSizeBytes();

            // In block mode the record is protected with a nonce and additional data built from
            // the sequence number. Otherwise the plaintext is padded explicitly before
            // EncryptData.
            if (session.ReadCipher.Cipher.IsBlockMode()) {
                BinaryBuffer nonce = new BinaryBuffer();
                BinaryBuffer additionalData = new BinaryBuffer();
                // One sequence number is taken per record, and the same value feeds both the nonce
                // and the additional data.
                long sequence = session.ReadCipher.NextSequenceNumber();

                // When IsReady is set, the nonce is the fixed IV merged with the sequence by
                // ApplyXorMask. Otherwise it is the fixed IV followed by the 8-byte sequence,
                // which is also sent in the record below.
                if (IsReady) {
                    nonce.WriteAll(ApplyXorMask((byte[])session.ReadCipher.GetFixedIV(), sequence));
                } else {
                    nonce.WriteAll(session.ReadCipher.GetFixedIV());
                    nonce.WriteInt64(sequence);
                }

                // The additional data is 13 bytes: sequence (8), type (1), version (2) and length
                // (2). The length is the plaintext length read from input, not the ciphertext
                // length.
                additionalData.WriteInt64(sequence);
                additionalData.WriteByte(contentType);
                additionalData.WriteInt16Value(version);
                additionalData.WriteInt16(length);

                // Sets the nonce and additional data on the cipher, so it must run before
                // EncryptData for the same record.
                session.ReadCipher.Cipher.TransformBlocks(nonce.ToArray(), additionalData.ToArray(), null);

                this.LogHexDump(TDS.Core.TDS_Token.DecodeCachedString(typeof(CipherTransform), 6, 1094133657), nonce.ToArray());
                this.LogHexDump(StringResolver.DecodeString(4L, null, 994091455, 1), additionalData.ToArray());
                this.LogHexDump(MelmeTro.core.ConnectionOption.DecodeString(15, 1116060979, 4), session.ReadCipher.Cipher.ExportKey());

                byte[] data = (byte[])input.ReadBytes(length);

                if (IsReady) {
                    this.LogHexDump(StringResolver.DecodeString(14L, null, 994091483, 6), data);

                    // Appends innerType after the payload, so a 10-byte payload becomes 11 bytes
                    // before it is encrypted.
                    byte[] inner = new byte[data.Length + 1];

                    TimeHelper.CopyBlock(data, 0, inner, 0, data.Length);

                    inner[data.Length] = innerType;

                    data = inner;
                    this.LogHexDump(ResponseParser.DecodeStringAlternate(3, 333550666, '\u008D'), inner);
                }

                byte[] encrypted = (byte[])session.ReadCipher.Cipher.EncryptData(data);
                this.LogHexDump(ReturnValueCommand.DecodeTableEntry(1079429100, 23, 6, 6L), encrypted);

                BinaryBuffer record = CreateBuffer(contentType, version);

                // The length field covers only what follows it. With IsReady that is the
                // ciphertext alone; otherwise the 8-byte sequence precedes it, so a 40-byte
                // ciphertext is announced as 48.
                if (IsReady) {
                    record.WriteInt16(encrypted.Length);
                    record.WriteAll(encrypted);
                } else {
                    record.WriteInt16(8 + encrypted.Length);
                    record.WriteInt64(sequence);
                    record.WriteAll(encrypted);
                }

                this.WriteChunk(record);
            } else {
                // Prepends blockSize random bytes only for non-stream ciphers when the session is
                // at least version 770. These bytes are counted in the padding computed below.
                if (!session.ReadCipher.Cipher.IsStreamMode() && session.IsAtLeastVersion770())
                    plain.WriteAll((byte[])CryptoHelper.CreateRandomBytes(blockSize));

                byte[] data = (byte[])input.ReadBytes(length);
                plain.WriteAll(data);

                long sequence = session.ReadCipher.NextSequenceNumber();
                // Runs before padding, and the padding is computed afterward from plain's current
                // length.
                WriteTransformed(data, plain, sequence, contentType);

                if (!session.ReadCipher.Cipher.IsStreamMode()) {
                    // Pads so that the payload plus a final length byte fills whole blocks. For
                    // example, with blockSize 16 and 37 bytes, (37+1)%16 is 6, so padding is 10.
                    // Ten bytes of value 10 plus a final 10 give 48 bytes. When (length+1) is
                    // already a multiple of the block size, padding resets to 0 and only a single
                    // 0 byte is added.
                    int padding = blockSize - (plain.GetLength() + 1) % blockSize;

                    if (padding == blockSize)
                        padding = 0;

                    for (int index = 0; index < padding; index++)
                        plain.WriteByteValue(padding);

                    plain.WriteByteValue(padding);
                }

                byte[] encrypted = (byte[])session.ReadCipher.Cipher.EncryptData(plain.ToArray());
                BinaryBuffer record = CreateBuffer(contentType, version);

                record.WriteInt16(encrypted.Length);
                record.WriteAll(encrypted);

                this.WriteChunk(record);
            }
        }
        
        /// <summary>
        /// Writes only the first GetLength bytes of the buffer's backing array. A null sink is
        /// skipped, so a record can go to one sink, both or neither.
        /// </summary>
        private void WriteChunk (BinaryBuffer buffer)
        {
			object data = buffer.GetBuffer();
			int length = buffer.GetLength();
						
			if(outputBuffer2 != null)
				outputBuffer2.WriteRange(data as byte[], 0, length);

			if (Channel != null)
				Channel.WriteRange(data as byte[], 0, length, 1, length);
        }

        /// <summary>
        /// Starts a record with its type byte and 16-bit version. The caller appends the 16-bit
        /// length and the body.
        /// </summary>
        private BinaryBuffer CreateBuffer (byte type, short version)
        {
            object obj = new BinaryBuffer();
            ((BinaryBuffer)obj).WriteByte(type);
            (obj as BinaryBuffer).WriteInt16Value(version);
            return (BinaryBuffer)obj;
        }

        /// <summary>
        /// Starts a buffer with a type byte followed by a 24-bit zero placeholder.
        /// </summary>
        private BinaryBuffer CreateTokenBuffer (byte type)
        {
            object buffer = new BinaryBuffer();
			((BinaryBuffer)buffer).WriteByte(type);						
			((BinaryBuffer)buffer).WriteInt24(0);						
			return buffer as BinaryBuffer;
        }

        /// <summary>
        /// Reads a 1 to 4 byte count of the list's bytes, then reads itemSize-wide integers into
        /// items until that many bytes have been read. It returns the bytes consumed, prefix
        /// included. For example, with lengthSize 2, itemSize 2 and count 6, it adds three items
        /// and returns 8. A count of 0 adds nothing and returns lengthSize.
        /// </summary>
        private static int ReadRecord(BinaryBuffer buffer, int lengthSize, int itemSize, JavaVector items)
        {
            int read = 0;
            int length = 0;
            switch (lengthSize)  
            {
                case 1: 
					length = buffer.ReadByte();
					break;
				
                case 2: 
					length = buffer.ReadInt16();
					break;
                
                case 3: 
					length = buffer.ReadInt24();
					break;
				
                case 4: 
					length = buffer.ReadInt32();
					break;
                
                default:
                    throw new ProtocolException(MelmeTro.core.SQLBrokerSettingsBuilder.Concat<object, object>(nsoftware.IPWorks.ECertMgr.DecodeString(lengthSize, 8, 675223751), (object)lengthSize, '˖', 644));
            }

            while (read < length)
            {
                int value;
                switch (itemSize)
                {
                    case 1:
                        value = buffer.ReadByte();
                        break;

                    case 2:
                        value = buffer.ReadInt16();
                        break;

                    case 3:
                        value = buffer.ReadInt24();
                        break;

                    case 4:
                        value = buffer.ReadInt32();
                        break;

                    default:
                        throw new ProtocolException(MelmeTro.core.SQLBrokerSettingsBuilder.Concat<object, object>(MelmeTro.core.MIMEPart.DecodeString(null, 2, '\u0086', 278935670), (object)itemSize, 'Θ', 970));
                }
                items.Add(value);
                read += itemSize;
            }

            return read + lengthSize;
        }

        /// <summary>
        /// Each entry is an optional key, a value length and that many bytes, and the outer count
        /// covers all entries. Because read starts at lengthSize, the loop stops at length plus
        /// lengthSize, and the return value includes the prefix. For example, with lengthSize 2,
        /// keySize 1, valueLengthSize 2 and count 8, one entry of 1 + 2 + 5 bytes is read and 10 is
        /// returned.
        /// </summary>
        private static int ReadValues (BinaryBuffer buffer, int lengthSize, int keySize, int valueLengthSize, JavaVector keys, JavaVector values)
        {
            int read = 0;
            int length = 0;
            switch (lengthSize)  
            {
                case 1: 
					length = buffer.ReadByte();
					break;
				
                case 2: 
					length = buffer.ReadInt16();
					break;
                
                case 3: 
					length = buffer.ReadInt24();
					break;
				
                case 4: 
					length = buffer.ReadInt32();
					break;
                
                default:
                    throw new ProtocolException(MelmeTro.core.SQLBrokerSettingsBuilder.Concat<object, object>(nsoftware.IPWorks.ECertMgr.DecodeString(4, 7, 675223752), (object)lengthSize, 'Ŭ', 318));
            }
            read += lengthSize;

            while (read < length + lengthSize)
            {
                int key = 0;
                switch (keySize)
                {
                    // A keySize of 0 reads no key and leaves keys unchanged, so values can hold
                    // more entries than keys.
                    case 0:
                        break;

                    case 1:
                        key = buffer.ReadByte();
                        keys.Add(key);
                        break;

                    case 2:
                        key = buffer.ReadInt16();
                        keys.Add(key);
                        break;

                    case 3:
                        key = buffer.ReadInt24();
                        keys.Add(key);
                        break;

                    case 4:
                        key = buffer.ReadInt32();
                        keys.Add(key);
                        break;

                    default:
                        throw new ProtocolException(MelmeTro.core.SQLBrokerSettingsBuilder.Concat<object, object>(StringResolver.DecodeString(7L, null, 994091467, 5), (object)keySize, 'C', 17));
                }
                read += keySize;

                int valueLength = 0;
                switch (valueLengthSize)  
                {
                    case 1: 
                        valueLength = buffer.ReadByte();
                        break;
                    
                    case 2: 
                        valueLength = buffer.ReadInt16();
                        break;
                    
                    case 3: 
                        valueLength = buffer.ReadInt24();
                        break;
                    
                    case 4: 
                        valueLength = buffer.ReadInt32();
                        break;
                    
                    default:
                        throw new ProtocolException(MelmeTro.core.SQLBrokerSettingsBuilder.Concat<object, object>(MelmeTro.core.MIMEPart.DecodeString(null, 7, 'P', 278935644), (object)valueLengthSize, 'ɮ', 572));
                }
                read += valueLengthSize;

                object value = buffer.ReadBytes(valueLength);
                read += valueLength;

                // Each value is stored as its own byte array, in the same order as the entries.
                values.Add((object)(value as byte[]));
            }

            return read;
        }
	}
}
