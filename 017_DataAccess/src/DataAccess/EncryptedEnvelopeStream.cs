/*
 * Turns a plaintext source stream into an encrypted envelope encoding that callers read as bytes.
 * The constructor encrypts one random content key to each recipient certificate's RSA public key
 * and builds the envelope structure. It splits the encoded structure at the encoder's position
 * into a header and a trailer, and prepares a padded symmetric encryptor. Reads then go through
 * FillBuffer, which steps a phase counter in the shared state object: header first, then the
 * source encrypted in chunks that are each wrapped as an ASN.1 OCTET STRING, then the final padded
 * block, then the trailer.
 */
using System;
using System.Security.Cryptography;

namespace DataAccess
{
    internal sealed class EncryptedEnvelopeStream : ByteStream
    {
        /// <summary>
        /// Plaintext input; it is read only during the content phase and closed by CloseStream.
        /// </summary>
        private ByteStream source;
        /// <summary>
        /// Count of valid bytes in the current output chunk held in state.Key; zero after
        /// FillBuffer means nothing is left to read.
        /// </summary>
        private int length;
        /// <summary>
        /// Encoded envelope bytes that come before the encrypted content; FillBuffer hands out a
        /// copy of them in phase 0.
        /// </summary>
        private byte[] header;
        /// <summary>
        /// Text whose bytes, if any, are encrypted ahead of the source data by seeding the carry
        /// buffer in phase 0.
        /// </summary>
        private string prefix;
        /// <summary>
        /// Shared read state: Key is the current output chunk, BlockSize the read position in it,
        /// Offset the phase (0 header, 1 content, 2 trailer, 3 done), Iv the carried-over plaintext
        /// tail, Buffer the trailer, and Transform the encryptor.
        /// </summary>
        private DecimalHolder.CryptoState state;

        internal EncryptedEnvelopeStream(ByteStream source, string prefix, byte[][] certificates, int count, string algorithm, int keySize, bool useOaep, bool usePkcs1Padder, string hashAlgorithm, string maskHashAlgorithm, string label)
        {
            this.state = new DecimalHolder.CryptoState();
            this.state.Transform = null;
            this.source = null;
            this.state.Key = null;
            this.state.Iv = new byte[0];
            this.state.BlockSize = 0;
            this.length = 0;
            this.header = null;
            this.state.Buffer = null;
            this.state.Offset = 0;
            this.prefix = ResponseParser.DecodeStringAlternate(3, 333513041, 'N');
            this.source = source;
            this.prefix = prefix;
            SignerKey[] recipients = new SignerKey[count];
            RelayStage[] publicKeys = new RelayStage[count];
            for (int index = 0; index < count; index++)
            {
                // Certificates are checked in order, and the message number is 1-based, so an
                // empty third entry is reported as 3.
                if (certificates[index] == null || certificates[index].Length == 0)
                {
                    throw new AppException(202, SqlExpression2.JoinStrings<object, object, object>(ResponseParser.DecodeStringFromTable(1, 851905680, 'Z'), (object)(index + 1), ResponseParser.DecodeStringFromTable(7, 851905697, 'r'), 684, 699));
                }
                recipients[index] = new SignerKey();
                recipients[index].Parse(certificates[index]);
                string keyAlgorithm = recipients[index].Content.PublicKeyInfo.Prefix.Identifier.Title;
                // A certificate whose public key algorithm identifier matches this value is
                // refused with code 199 before its key is used.
                if (StringDecoder.EqualsIgnoreCase(keyAlgorithm, MelmeTro.core.MIMEPart.DecodeString(null, 7, 'p', 278923190)))
                {
                    throw new AppException(199, MelmeTro.core.ConnectionOption.DecodeString(15, 1116076831, 6));
                }
                publicKeys[index] = (RelayStage)recipients[index].Content.PublicKeyInfo.Fallback;
            }
            // The IV is 16 bytes when the algorithm name contains the tested text and 8 bytes
            // otherwise; the same IV goes into the algorithm parameters and the encryptor.
            byte[] iv = new byte[StringMatcher3.Contains<string, string>(algorithm, nsoftware.IPWorks.ECertMgr.DecodeString(keySize, 2, 675239738), 'ΰ', 'ϐ') ? 16 : 8];
            byte[][] encryptedKeys = new byte[count][];
            // For these three names the key size is fixed at 192, 64 or 128 bits, whatever the
            // caller passed; any other name keeps the caller's keySize.
            if (SmpSessionTable.KeysEqual<string, string>(algorithm, ReturnValueCommand.DecodeTableEntry(1079440148, 29, 2, 15L), 'Έ', 'Ϧ'))
            {
                keySize = 192;
            }
            else if (SmpSessionTable.KeysEqual<string, string>(algorithm, ReturnValueCommand.DecodeTableEntry(1079440480, 13, 3, 2L), 'ʁ', '˯'))
            {
                keySize = 64;
            }
            else if (SmpSessionTable.KeysEqual<string, string>(algorithm, StringResolver.DecodeString(9L, null, 994093212, 2), 'ʶ', '˘'))
            {
                keySize = 128;
            }
            // The key must be a whole number of bytes; for example 256 bits gives a 32-byte key,
            // while 100 is rejected with code 194.
            if (keySize % 8 != 0)
            {
                throw new AppException(194, MelmeTro.core.MIMEPart.DecodeString(null, 4, 'À', 279026634));
            }
            byte[] key = new byte[keySize / 8];
            RandomSource random = new RandomSource();
            random.FillRandomBytes(iv);
            random.FillRandomBytes(key);
            // labelBytes stays empty unless OAEP is used with a non-empty label; the same value is
            // later written into the OAEP parameters, so the label in the encoding matches the one
            // used to encrypt.
            object labelBytes = DataChannelBase.EmptyBytes;
            // Keys go through the RSAParameters-based helper when OAEP is requested or the PKCS#1
            // padder is turned off; only non-OAEP with usePkcs1Padder uses Pkcs1Padder.
            if (useOaep || !usePkcs1Padder)
            {
                for (int index = 0; index < count; index++)
                {
                    RSAParameters rsaKey = new RSAParameters();
                    rsaKey.Modulus = publicKeys[index].First.Buffer;
                    rsaKey.Exponent = publicKeys[index].Second.Buffer;
                    try
                    {
                        if (useOaep && !StringDecoder.IsNullOrEmpty(label))
                        {
                            labelBytes = StringDecoder.ApplyCipherBytes(8, StringDecoder.GetBytes(label));
                        }
                        // The hash defaults are written back into the parameters, so later
                        // recipients and the OAEP parameter block below see the same resolved
                        // names.
                        if (StringDecoder.IsNullOrEmpty(hashAlgorithm))
                        {
                            hashAlgorithm = TDS.Core.TDS_Token.DecodeCachedString(typeof(nsoftware.core.IIpportEvents), 6, 1094184772);
                        }
                        if (StringDecoder.IsNullOrEmpty(maskHashAlgorithm))
                        {
                            maskHashAlgorithm = hashAlgorithm;
                        }
                        encryptedKeys[index] = CryptoHelpers.EncryptDsaFull(rsaKey, key, useOaep, (byte[])labelBytes, hashAlgorithm, maskHashAlgorithm);
                    }
                    catch (CryptographicException ex)
                    {
                        // RSA failures for any recipient abort construction with code 220; no
                        // partial envelope is kept.
                        throw new AppException(ex, 220, DaemonDataSourceFactory.ResolveName('s', 3, 1485157177, typeof(BitWriter)));
                    }
                }
            }
            else
            {
                for (int index = 0; index < count; index++)
                {
                    encryptedKeys[index] = Pkcs1Padder.PadAndEncrypt(key, publicKeys[index].First.Buffer, publicKeys[index].Second.Buffer, false);
                }
            }
            // Builds the envelope structure; each recipient entry names its certificate by issuer
            // and serial number and carries that recipient's encrypted copy of the one shared
            // content key.
            PipelineStage envelope = new PipelineStage();
            envelope.Primary.Title = ResponseParser.DecodeStringAlternate(3, 333548392, '¥');
            CompositeReader content = new CompositeReader();
            content.Writer.Value = 0;
            for (int index = 0; index < count; index++)
            {
                CompositeWriter recipient = new CompositeWriter();
                recipient.Emitter.Buffer = encryptedKeys[index];
                recipient.RowSection.Value = 0;
                recipient.CipherWriter.Issuer = recipients[index].Content.Issuer;
                recipient.CipherWriter.Issuer.Name = recipients[index].Content.Issuer.Name;
                recipient.CipherWriter.SerialNumber = recipients[index].Content.SerialNumber;
                recipient.CipherWriter.SerialNumber.Buffer = recipients[index].Content.SerialNumber.Buffer;
                // The key-encryption algorithm identifier depends only on useOaep, not on which
                // encryption helper ran above.
                recipient.ArgumentWriter.Identifier.Title = useOaep ? MelmeTro.Formatters.toitalic.DecodeString(991503456, 'a', 4) : ResponseParser.DecodeStringFromTable(8, 851920409, 'C');
                recipient.ArgumentWriter.Parameters = new IntegerMessage();
                // With OAEP the parameters record the hash, the mask hash and the label; without
                // OAEP they stay an empty IntegerMessage.
                if (useOaep)
                {
                    LoginRequest oaepParameters = new LoginRequest();
                    oaepParameters.Columns = new ListViewAdapter();
                    oaepParameters.Columns.Identifier.Title = StringConverter.ClassifyString(hashAlgorithm);
                    oaepParameters.Values = new DataWriter();
                    if (StringDecoder.IsNullOrEmpty(maskHashAlgorithm))
                    {
                        maskHashAlgorithm = hashAlgorithm;
                    }
                    oaepParameters.Values.Algorithm.Oid.Value = StringConverter.ClassifyString(maskHashAlgorithm);
                    oaepParameters.Parameters = new ListViewAdapter();
                    oaepParameters.Parameters.Identifier.Title = TDS.Core.TDS_Token.DecodeCachedString(typeof(execmodel.Statement<>), 4, 1094150566);
                    EncoderHolder labelHolder = new EncoderHolder();
                    labelHolder.Buffer = labelBytes as byte[];
                    oaepParameters.Parameters.Parameters = labelHolder;
                    recipient.ArgumentWriter.Parameters = oaepParameters;
                }
                recipient.RowSection.Value = 0;
                // Recipients are added in the same order as the certificates array.
                content.Visitor.AddChild(recipient);
            }
            content.Reader.ContentType.Title = MelmeTro.core.MIMEPart.DecodeString(null, 4, 'À', 278923137);
            content.Reader.ContentEncryptionAlgorithm.Identifier.Title = algorithm;
            object parameters = null;
            // One algorithm gets a parameter object that holds both the IV and a mode derived from
            // keySize; every other algorithm's parameters are just the IV.
            if (SmpSessionTable.KeysEqual<string, string>(algorithm, DaemonDataSourceFactory.ResolveName('z', 5, 1485168823, typeof(nsoftware.IPWorks.DefaultECertMgrEvents)), 'ɶ', 'Ș'))
            {
                parameters = new ReportWriter2();
                ((ReportWriter2)parameters).Formatter.Buffer = iv;
                ((ReportWriter2)parameters).SetMode(keySize);
            }
            else
            {
                parameters = new EncoderHolder(iv);
            }
            // For this algorithm name the parameters are marked inactive, so the IV is not written
            // into the encoding.
            if (SmpSessionTable.KeysEqual<string, string>(algorithm, StringResolver.DecodeString(0L, null, 994093212, 2), '͋', '̥'))
            {
                content.Reader.ContentEncryptionAlgorithm.Parameters.SetActive(false);
            }
            else
            {
                content.Reader.ContentEncryptionAlgorithm.Parameters = (MessageBase)parameters;
            }
            envelope.Buffer10.Inner = content;
            // The encoder's Position marks where encrypted content belongs; bytes before it become
            // the header and bytes from it to the end become the trailer read in phase 2.
            DatabaseHelper encoded = envelope.BuildEnvelope() as DatabaseHelper;
            this.header = StringDecoder.SliceBytes(encoded.Buffer, 0, encoded.Position);
            this.state.Buffer = StringDecoder.SliceBytes(encoded.Buffer, encoded.Position, encoded.Buffer.Length - encoded.Position);
            object cipher = null;
            try
            {
                // The symmetric implementation is picked by algorithm name; an unmatched name
                // throws code 194 with the name in the message, after the envelope has already
                // been encoded.
                if (SmpSessionTable.KeysEqual<string, string>(algorithm, ReturnValueCommand.DecodeTableEntry(1079440150, 23, 0, 0L), 'Ϗ', 'Ρ'))
                {
                    cipher = CryptoHelpers.CreateSymmetric(StringResolver.DecodeString(11L, null, 994136097, 5));
                }
                else if (SmpSessionTable.KeysEqual<string, string>(algorithm, DaemonDataSourceFactory.ResolveName('\u0091', 0, 1485168818, typeof(HeaderLayout)), 'Ÿ', 'Ė'))
                {
                    cipher = CryptoHelpers.CreateSymmetric(StringResolver.DecodeString(9L, null, 994136162, 6));
                }
                else if (SmpSessionTable.KeysEqual<string, string>(algorithm, ReturnValueCommand.DecodeTableEntry(1079440487, 27, 4, 13L), 'ʧ', 'ˉ'))
                {
                    cipher = CryptoHelpers.CreateSymmetric(StringResolver.DecodeString(6L, null, 994136147, 4));
                }
                else if (SmpSessionTable.KeysEqual<string, string>(algorithm, StringResolver.DecodeString(6L, null, 994093213, 3), 'V', '8'))
                {
                    cipher = CryptoHelpers.CreateSymmetric(StringResolver.DecodeString(5L, null, 994136125, 8));
                }
                else if (StringMatcher3.Contains<string, string>(algorithm, nsoftware.IPWorks.ECertMgr.DecodeString(count, 0, 675239736), 'ɵ', 'ȕ'))
                {
                    cipher = CryptoHelpers.CreateSymmetric(MelmeTro.Formatters.toitalic.DecodeString(991527713, 'º', 8));
                }
                else
                {
                    throw new AppException(194, string.Concat(TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.core.IConnectionPoolEvents), 7, 1094149923), algorithm, TDS.Core.TDS_Token.DecodeCachedString(typeof(NullCriteriaFormulaRewriter), 6, 1094186475)));
                }
                // PKCS7 padding is why the final block can always be produced from the 1 to
                // blockSize carried bytes, or from none, which yields a whole padding block.
                CryptoHelpers.ApplyPaddingMode(cipher as SymmetricAlgorithm, PaddingMode.PKCS7);
                this.state.Transform = (cipher as SymmetricAlgorithm).CreateEncryptor(key, iv);
            }
            catch (CryptographicException)
            {
                throw new AppException(220, DaemonDataSourceFactory.ResolveName('\u009E', 4, 1485157182, typeof(EventForwarder)));
            }
        }

        /// <summary>
        /// Returns the next byte of the current chunk, refilling once when it is used up; -1 means
        /// FillBuffer produced nothing, which happens after the trailer.
        /// </summary>
        public override int ReadByte()
        {
            int result;
            if (this.state.BlockSize < this.length)
            {
                result = this.state.Key[this.state.BlockSize++];
            }
            else
            {
                this.FillBuffer();
                if (this.length > 0)
                {
                    result = this.state.Key[this.state.BlockSize++];
                }
                else
                {
                    result = -1;
                }
            }
            return result;
        }

        public override int Read(byte[] buffer)
        {
            return Read(buffer, 0, buffer.Length);
        }

        /// <summary>
        /// Keeps refilling and copying until count bytes are delivered or the stream ends, so a
        /// short or zero return means the end of the envelope and not a partial chunk.
        /// </summary>
        public override int Read(byte[] buffer, int offset, int count)
        {
            int copied;
            int total = 0;
            do
            {
                if (this.state.BlockSize >= this.length)
                {
                    this.FillBuffer();
                }
                if (this.length <= 0)
                {
                    return total;
                }
                // Bytes taken this pass are derived from what the caller still wants and what
                // remains in the current chunk.
                copied = TableBuilder.ComputeSlot(count - total, this.length - this.state.BlockSize, 696, '˙');
                TimeHelper.CopyBlock(this.state.Key, this.state.BlockSize, buffer, offset + total, copied);
                total += copied;
                this.state.BlockSize = this.state.BlockSize + copied;
            }
            while (total < count);
            return total;
        }

        /// <summary>
        /// Counts the unread bytes of the current chunk plus what the source reports, and never
        /// returns less than zero.
        /// </summary>
        public override int Available()
        {
            int available = this.length - this.state.BlockSize + this.source.Available();
            int result;
            if (available > 0)
            {
                result = available;
            }
            else
            {
                result = 0;
            }
            return result;
        }

        /// <summary>
        /// Only the source is closed; the encryptor and buffers are left as they are.
        /// </summary>
        public override void CloseStream()
        {
            this.source.CloseStream();
        }

        private void FillBuffer()
        {
            // Every call discards the previous chunk; the switch then either serves a whole stored
            // block or falls through to encrypt more content in phase 1.
            this.state.BlockSize = this.length = 0;
            switch (this.state.Offset)
            {
                case 0:
                    // A copy is handed out, so reads never change the stored header.
                    this.state.Key = StringDecoder.CloneBytes(this.header);
                    this.length = this.state.Key.Length;
                    this.state.Offset = 1;
                    // If the prefix's length is positive, its bytes become the initial carry, so
                    // they are encrypted before any source data.
                    if (execmodel.ExistsExecutor.GetLength<string>(this.prefix, '̋', '̿') > 0)
                    {
                        this.state.Iv = StringDecoder.GetBytes(this.prefix);
                    }
                    return;
                case 1:
                    break;
                // The trailer is served once; after phase 3 the default case leaves length at 0
                // and reads end.
                case 2:
                    this.state.Key = StringDecoder.CloneBytes(this.state.Buffer);
                    this.length = this.state.Key.Length;
                    this.state.Offset = 3;
                    return;
                default:
                    return;
            }
            // The carry is placed first and the source fills the rest, so each read asks for at
            // most 65536 bytes minus the carry length.
            byte[] input = new byte[65536];
            TimeHelper.CopyBlock(this.state.Iv, 0, input, 0, this.state.Iv.Length);
            this.length = this.source.Read(input, this.state.Iv.Length, input.Length - this.state.Iv.Length);
            byte[] output;
            int headerLength;
            if (this.length > 0)
            {
                this.length += this.state.Iv.Length;
                // The tail is always held back, a whole block when the total is block-aligned, so
                // TransformFinalBlock later has real data to pad. For example, with block size 16
                // and total 100, 4 bytes are carried and 96 are encrypted; with total 96, 16 are
                // carried and 80 are encrypted.
                int remainder = this.length % this.state.Transform.InputBlockSize;
                int kept = remainder != 0 ? remainder : this.state.Transform.InputBlockSize;
                this.length -= kept;
                this.state.Iv = StringDecoder.SliceBytes(input, this.length, kept);
                // When everything fits in the carry, for example 10 bytes with block size 16,
                // nothing is emitted, and the method recurses to read more rather than return an
                // empty chunk that would look like the end.
                if (this.length == 0)
                {
                    this.FillBuffer();
                    return;
                }
                output = new byte[this.length];
                try
                {
                    this.length = this.state.Transform.TransformBlock(input, 0, this.length, output, 0);
                }
                catch (Exception ex)
                {
                    throw new DateTimeParseException(220, QueryPreparationStatement.ConcatenateValues<string, string>(ResponseParser.DecodeStringFromTable(6, 851905715, 'H'), AppException.GetMessage(ex), 64, 86));
                }
                // Six extra bytes cover the largest header WriteOctetStringHeader writes: the tag,
                // a length-of-length byte and up to four length bytes.
                this.state.Key = new byte[this.length + 6];
                headerLength = WriteOctetStringHeader(this.state.Key, this.length);
                TimeHelper.CopyBlock(output, 0, this.state.Key, headerLength, this.length);
                this.length += headerLength;
            }
            else
            {
                // The source is exhausted, so the carried tail is finished with padding, wrapped
                // the same way, and the phase moves on to the trailer.
                try
                {
                    output = this.state.Transform.TransformFinalBlock(this.state.Iv, 0, this.state.Iv.Length);
                    this.state.Key = new byte[output.Length + 6];
                    headerLength = WriteOctetStringHeader(this.state.Key, output.Length);
                    TimeHelper.CopyBlock(output, 0, this.state.Key, headerLength, output.Length);
                    this.length = headerLength + output.Length;
                    this.state.Offset = 2;
                }
                catch (Exception)
                {
                    throw new DateTimeParseException(192, StringResolver.DecodeString(7L, null, 994115328, 3));
                }
            }
        }

        /// <summary>
        /// Writes the ASN.1 OCTET STRING tag and length into the start of the buffer and returns
        /// the number of bytes used. Sizes under 128 use one length byte (100 gives 04 64,
        /// returning 2); larger sizes use the long form with the fewest big-endian bytes (300 gives
        /// 04 82 01 2C, returning 4).
        /// </summary>
        private static int WriteOctetStringHeader(byte[] buffer, int size)
        {
            int byteCount, index, remaining;
            int position = 0;
            buffer[position++] = (byte)4;
            if (size < 128)
            {
                buffer[position++] = (byte)size;
            }
            else
            {
                byteCount = 0;
                index = 0;
                // Finds the highest non-zero byte among the four low bytes of size; that byte's
                // position plus one is the number of length bytes.
                while (index < 4)
                {
                    if (size >> 8 * index != 0)
                    {
                        byteCount = index + 1;
                    }
                    index++;
                }
                buffer[position++] = (byte)(byteCount | 128);
                remaining = byteCount;
                while (remaining > 0)
                {
                    // Emits the length bytes from most significant to least.
                    buffer[position++] = (byte)((int)((uint)size >> (8 * remaining - 8)) & 0xFF);
                    remaining--;
                }
            }
            return position;
        }

        /// <summary>
        /// Runs QueryNormalizer2.RegisterResourceResolver once, before the first instance is
        /// created or any static member is used.
        /// </summary>
        static EncryptedEnvelopeStream()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }
    }
}
