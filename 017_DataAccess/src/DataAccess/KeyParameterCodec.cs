/*
 * Holds the numbers of a public key, following the OpenPGP algorithm numbering: RSA (1, 2, 3),
 * Elgamal (16) or DSA (17), chosen by the Flags6 byte. It also holds the packet version, creation
 * time and validity, and moves them between three forms: .NET RSAParameters, DSAParameters or
 * KeyMaterial objects, the packet body written by OnBufferReady and parsed by OnStart, and the
 * text built by ToString. Field getters call base.Process() before reading, and setters call
 * base.BeginRead() after a change. The fingerprint is hashed from the packet body for version 4,
 * or from the modulus and exponent for versions 2 and 3, and is then cached. The 8-byte key id is
 * cut from the fingerprint or from the modulus.
 */
using System.Security.Cryptography;

namespace DataAccess
{
    /// <summary>
    /// Public key packet holding RSA, DSA or Elgamal key numbers,
    /// with fingerprint and key id calculation.
    /// </summary>
    internal class KeyParameterCodec : Envelope2
    {
        /// <summary>
        /// Only 2, 3 and 4 pass ValidateVersion. Version 4 selects the hashed-body fingerprint,
        /// while 2 and 3 add the validity field and take the key id from the modulus.
        /// </summary>
        private int packetVersion;
        /// <summary>
        /// Serialized with Envelope2.WriteMilliseconds and parsed back with ReadMilliseconds, so
        /// both sides must keep the same unit.
        /// </summary>
        private long creationTime;
        /// <summary>
        /// Written and read as a 2-byte field only for versions 2 and 3; version 4 packets neither
        /// carry nor use it.
        /// </summary>
        private int validityDays;
        /// <summary>
        /// Algorithm byte: 1, 2 or 3 use the modulus and exponent, 16 uses P, generator and Y, and
        /// 17 uses P, Q, generator and Y. Any other value makes ReadKeyParameters and OnBufferReady
        /// throw error 109.
        /// </summary>
        protected internal byte Flags6;
        internal ByteBuffer6 Scratch2;
        /// <summary>
        /// WriteSignature fills this cache on first use and reuses it afterwards unless IsReading()
        /// returns true.
        /// </summary>
        private ByteBuffer6 fingerprint = new ByteBuffer6();
        /// <summary>
        /// Each key number sits in its own buffer as unsigned big-endian bytes, the order .NET
        /// RSAParameters and DSAParameters use, which is why leading zero bytes can be skipped or
        /// trimmed.
        /// </summary>
        protected internal ByteBuffer6 ModulusBuffer = new ByteBuffer6();
        protected internal ByteBuffer6 ExponentBuffer = new ByteBuffer6();
        protected internal ByteBuffer6 PrimePBuffer = new ByteBuffer6();
        protected internal ByteBuffer6 PrimeQBuffer = new ByteBuffer6();
        protected internal ByteBuffer6 GeneratorBuffer = new ByteBuffer6();
        protected internal ByteBuffer6 PublicYBuffer = new ByteBuffer6();

        /// <summary>
        /// The runtime runs this once, before the first instance is created or a static member is
        /// used, so the resolver registration precedes any packet work.
        /// </summary>
        static KeyParameterCodec()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }

        /// <summary>
        /// A new key defaults to version 4, the current timestamp, algorithm 1 and a validity of 0;
        /// SetMode(6) is handed to the base class before any field is set.
        /// </summary>
        public KeyParameterCodec()
        {
            SetMode(6);
            packetVersion = 4;
            creationTime = CryptoHelpers2.GetCurrentTimestamp();
            Flags6 = 1;
            validityDays = 0;
        }

        /// <summary>
        /// Packet version.
        /// </summary>
        public int BeginRead()
        {
            base.Process();
            return packetVersion;
        }

        public void SetState(int value)
        {
            // An unchanged value returns before validation and before base.BeginRead(), so setting
            // the same version twice has no side effect.
            if (packetVersion == value)
                return;

            ValidateVersion(value);
            packetVersion = value;
            // After validation only 2 or 3 reach this branch. Moving back to version 4 does not
            // set the flag again.
            if (packetVersion <= 3)
                SetConfigFlag(false);
            base.BeginRead();
        }

        /// <summary>
        /// Creation time.
        /// </summary>
        public long GetMode()
        {
            base.Process();
            return creationTime;
        }

        /// <summary>
        /// Validity period in days (version 2 and 3 packets).
        /// </summary>
        public int GetQuoteString()
        {
            base.Process();
            return validityDays;
        }

        public void SetVersion(int value)
        {
            // No range check is made here; the value is written as 2 bytes for versions 2 and 3
            // only.
            if (validityDays == value)
                return;

            validityDays = value;
            base.BeginRead();
        }

        /// <summary>
        /// Public key algorithm.
        /// </summary>
        public byte Process()
        {
            base.Process();
            return Flags6;
        }

        public void SetFlags(byte value)
        {
            // Any byte is accepted here. An unsupported algorithm is only reported later, by
            // ReadKeyParameters or OnBufferReady.
            if (Flags6 == value)
                return;

            Flags6 = value;
            base.BeginRead();
        }

        /// <summary>
        /// Key size in bits, taken from the modulus or else from the prime P.
        /// </summary>
        public int GetCrLf()
        {
            base.Process();
            // The modulus wins when both are present. With neither buffer filled, the size is 0.
            if (ModulusBuffer.GetLength() > 0 || PrimePBuffer.GetLength() > 0)
            {
                ByteBuffer6 source = ModulusBuffer.GetLength() > 0 ? ModulusBuffer : PrimePBuffer;
                int index = 0;
                // Skips leading zero bytes: a 257-byte modulus starting with 0x00 gives index 1.
                while (source.GetBytes()[index] == 0)
                    index++;
                // Counts whole bytes, so the traced 257-byte modulus reports (257 - 1) * 8 = 2048,
                // and a 256-byte number whose top byte is 0x01 also reports 2048.
                return (source.GetLength() - index) * 8;
            }
            return 0;
        }

        public byte[] IsMarked()
        {
            base.Process();
            return ModulusBuffer.GetBytes();
        }

        public int Reset()
        {
            base.Process();
            return ModulusBuffer.GetLength();
        }

        public void AppendModulus(byte[] data, int length)
        {
            // Stores length bytes of data through SetBytes and then notifies the base class; the
            // other Append methods below follow the same pattern for their own buffers.
            ModulusBuffer.SetBytes(data, length);
            base.BeginRead();
        }

        public byte[] GetHeaderSeparator()
        {
            base.Process();
            return ExponentBuffer.GetBytes();
        }

        public int GetOsMajorVersion()
        {
            base.Process();
            return ExponentBuffer.GetLength();
        }

        public void AppendBytes2(byte[] data, int length)
        {
            ExponentBuffer.SetBytes(data, length);
            base.BeginRead();
        }

        public byte[] BeginWrite()
        {
            base.Process();
            return PrimePBuffer.GetBytes();
        }

        public int GetPrimePLength()
        {
            base.Process();
            return PrimePBuffer.GetLength();
        }

        public void AppendPrimeP(byte[] data, int length)
        {
            PrimePBuffer.SetBytes(data, length);
            base.BeginRead();
        }

        public byte[] GetPrimeQ()
        {
            base.Process();
            return PrimeQBuffer.GetBytes();
        }

        public int GetPrimeQLength()
        {
            base.Process();
            return PrimeQBuffer.GetLength();
        }

        public void AppendPrimeQ(byte[] data, int length)
        {
            PrimeQBuffer.SetBytes(data, length);
            base.BeginRead();
        }

        public byte[] GetGenerator()
        {
            base.Process();
            return GeneratorBuffer.GetBytes();
        }

        public int GetGeneratorLength()
        {
            base.Process();
            return GeneratorBuffer.GetLength();
        }

        public void AppendGenerator(byte[] data, int length)
        {
            GeneratorBuffer.SetBytes(data, length);
            base.BeginRead();
        }

        public byte[] GetPublicY()
        {
            base.Process();
            return PublicYBuffer.GetBytes();
        }

        public int GetPublicYLength()
        {
            base.Process();
            return PublicYBuffer.GetLength();
        }

        public void AppendPublicY(byte[] data, int length)
        {
            PublicYBuffer.SetBytes(data, length);
            base.BeginRead();
        }

        public virtual int GetHeaderLength()
        {
            // The base class supplies this length. WriteSignature writes it as the 2-byte length
            // after the 0x99 tag and hashes that many body bytes; being virtual, a subclass can
            // change what is hashed.
            return base.GetQuoteString();
        }

        /// <summary>
        /// Returns the key numbers as RSAParameters, DSAParameters or KeyMaterial.
        /// </summary>
        public object ReadKeyParameters()
        {
            // BeginRead() here is this class's version getter, so an invalid stored version throws
            // error 108 before any number is read.
            ValidateVersion(BeginRead());
            byte algorithm = Process();
            switch (algorithm)
            {
                // All three RSA values map to the same structure with only Modulus and Exponent
                // set; the private members stay at their defaults.
                case 1:
                case 2:
                case 3:
                    RSAParameters rsa = default(RSAParameters);
                    rsa.Modulus = IsMarked();
                    rsa.Exponent = GetHeaderSeparator();
                    return rsa;
                // Elgamal numbers ride in KeyMaterial as Salt = P, Iv = generator and Nonce = Y;
                // WriteKeyParameters uses the same mapping in reverse.
                case 16:
                    KeyMaterial material = new KeyMaterial();
                    material.Salt = BeginWrite();
                    material.Iv = GetGenerator();
                    material.Nonce = GetPublicY();
                    return material;
                case 17:
                    DSAParameters dsa = default(DSAParameters);
                    dsa.Y = GetPublicY();
                    dsa.P = BeginWrite();
                    dsa.G = GetGenerator();
                    dsa.Q = GetPrimeQ();
                    return dsa;
                default:
                    // The message ends with the algorithm name from LookupCharName, and the error
                    // code 109 matches the other unsupported-algorithm paths.
                    ByteBuffer6 message = new ByteBuffer6();
                    message.SetText(MelmeTro.core.ConnectionOption.DecodeString(14, 1116077100, 7));
                    message.AppendText(CryptoHelpers2.LookupCharName(Process()));
                    throw new AppException(109, message.GetText());
            }
        }

        /// <summary>
        /// Stores the key numbers from RSAParameters, DSAParameters or KeyMaterial.
        /// </summary>
        public virtual void WriteKeyParameters(object parameters)
        {
            if (parameters is RSAParameters)
            {
                // Unboxing copies the struct, so reassigning Modulus below changes only this local
                // copy and leaves the caller's parameters untouched.
                RSAParameters rsa = (RSAParameters)parameters;
                // Drops one leading zero byte per pass: a 257-byte modulus [0x00, 0xC3, ...]
                // becomes 256 bytes. An empty Modulus throws IndexOutOfRangeException on the first
                // check.
                while (rsa.Modulus[0] == 0)
                {
                    byte[] trimmed = new byte[rsa.Modulus.Length - 1];
                    NetworkUtilities.CopyBytes(rsa.Modulus, 1, trimmed, 0, trimmed.Length);
                    rsa.Modulus = trimmed;
                }
                AppendModulus(rsa.Modulus, rsa.Modulus.Length);
                AppendBytes2(rsa.Exponent, rsa.Exponent.Length);
                // Algorithm 1 is stored for every RSA input, even if the key previously held 2 or
                // 3.
                SetFlags(1);
            }
            else if (parameters is DSAParameters)
            {
                DSAParameters dsa = (DSAParameters)parameters;
                // The four DSA numbers are stored as given, without the zero trimming done for
                // RSA, and the algorithm becomes 17.
                AppendPublicY(dsa.Y, dsa.Y.Length);
                AppendPrimeP(dsa.P, dsa.P.Length);
                AppendGenerator(dsa.G, dsa.G.Length);
                AppendPrimeQ(dsa.Q, dsa.Q.Length);
                SetFlags(17);
            }
            else if (parameters is KeyMaterial)
            {
                KeyMaterial material = (KeyMaterial)parameters;
                // Reverses the KeyMaterial mapping used by ReadKeyParameters: Salt goes to P, Iv
                // to the generator and Nonce to Y, and the algorithm becomes 16.
                AppendPrimeP(material.Salt, material.Salt.Length);
                AppendGenerator(material.Iv, material.Iv.Length);
                AppendPublicY(material.Nonce, material.Nonce.Length);
                SetFlags(16);
            }
            else
            {
                ByteBuffer6 message = new ByteBuffer6();
                message.SetText(MelmeTro.core.ConnectionOption.DecodeString(5, 1116077091, 8));
                // The message names the currently stored algorithm, not the type of the object
                // passed in.
                message.AppendText(CryptoHelpers2.LookupCharName(Process()));
                throw new AppException(109, message.GetText());
            }
        }

        /// <summary>
        /// Writes the 8 byte key id.
        /// </summary>
        public void WriteStateTo(ByteBuffer6 output)
        {
            ValidateVersion(BeginRead());
            ByteBuffer6 digest = new ByteBuffer6();
            if (BeginRead() == 4)
            {
                // For version 4 the key id comes from the fingerprint. Remove gets the digest
                // length minus 8 (12 for a 20-byte digest), and the 8 bytes then copied out form
                // the id.
                WriteSignature(digest);
                digest.Remove(digest.GetLength() - 8);
                output.Append(digest.GetBytes(), 8);
            }
            else
            {
                base.Process();
                // For versions 2 and 3 the id is the last 8 bytes of the modulus: for a 256-byte
                // modulus, bytes 248 to 255.
                output.Append(ModulusBuffer.GetBytesFrom(ModulusBuffer.GetLength() - 8), 8);
            }
        }

        /// <summary>
        /// Writes the key fingerprint, computing it when needed.
        /// </summary>
        public void WriteSignature(ByteBuffer6 output)
        {
            ValidateVersion(BeginRead());
            // The hash is computed when the cache is empty or IsReading() returns true; otherwise
            // the stored bytes are returned as they are.
            if (fingerprint.GetLength() <= 0 || IsReading())
            {
                ByteBuffer6 data = new ByteBuffer6();
                if (BeginRead() == 4)
                {
                    // Tag byte 0x99 (153) and a 2-byte body length come first, as in the OpenPGP
                    // version 4 fingerprint input.
                    data.AppendByte((byte)153);
                    Envelope2.WriteInt(data, GetHeaderLength(), 2);
                }

                // The hash is chosen by selector 2 for version 4 and selector 1 for versions 2 and
                // 3.
                HashAlgorithm hash = CryptoHelpers2.CreateHashAlgorithm(BeginRead() == 4 ? 2 : 1);
                try
                {
                    if (BeginRead() == 4)
                    {
                        // Version 4 hashes the tag, the length and then GetHeaderLength() bytes of
                        // the serialized body taken from the base class.
                        data.Append(base.GetHeaderSeparator(), GetHeaderLength());
                    }
                    else if (BeginRead() == 2 || BeginRead() == 3)
                    {
                        // Versions 2 and 3 hash the raw modulus bytes followed by the raw exponent
                        // bytes, with no tag or length prefixes.
                        data.Append(IsMarked(), Reset());
                        data.Append(GetHeaderSeparator(), GetOsMajorVersion());
                    }
                    CryptoHelpers2.HashBytesInto(hash, data.GetBytes(), data.GetLength());
                    CryptoHelpers2.WriteHashResult(hash, fingerprint);
                }
                catch (CryptographicException ex)
                {
                    throw new AppException(ex);
                }
            }
            output.SetBytes(fingerprint.GetBytes(), fingerprint.GetLength());
        }

        private void ValidateVersion(int value)
        {
            // Any value outside 2 to 4, including 0 and negative numbers, throws error 108 with
            // the rejected value in the message.
            if (value == 2 || value == 3 || value == 4)
                return;

            ByteBuffer6 message = new ByteBuffer6();
            message.SetText(nsoftware.IPWorks.ECertMgr.DecodeString(7, 0, 675238962));
            message.AppendNumber(value);
            message.AppendText(MelmeTro.core.MIMEPart.DecodeString(null, 5, '}', 279026228));
            throw new AppException(108, message.GetText());
        }

        protected internal override void OnBufferReady(ByteBuffer6 output)
        {
            // Fields are written in a fixed order: version (1 byte), creation time, validity (2
            // bytes, versions 2 and 3 only), algorithm (1 byte), then the numbers. OnStart reads
            // the same order, so the two methods must change together.
            ValidateVersion(packetVersion);
            Envelope2.WriteInt(output, packetVersion, 1);
            Envelope2.WriteMilliseconds(output, creationTime);
            if (packetVersion == 2 || packetVersion == 3)
                Envelope2.WriteInt(output, validityDays, 2);
            Envelope2.WriteInt(output, Flags6, 1);

            // Each number is written with WritePaddedBits, RSA as n and e, Elgamal as P, G and Y,
            // and DSA as P, Q, G and Y.
            switch (Flags6)
            {
                case 1:
                case 2:
                case 3:
                    Envelope2.WritePaddedBits(output, ModulusBuffer.GetBytes(), ModulusBuffer.GetLength());
                    Envelope2.WritePaddedBits(output, ExponentBuffer.GetBytes(), ExponentBuffer.GetLength());
                    break;
                case 16:
                    Envelope2.WritePaddedBits(output, PrimePBuffer.GetBytes(), PrimePBuffer.GetLength());
                    Envelope2.WritePaddedBits(output, GeneratorBuffer.GetBytes(), GeneratorBuffer.GetLength());
                    Envelope2.WritePaddedBits(output, PublicYBuffer.GetBytes(), PublicYBuffer.GetLength());
                    break;
                case 17:
                    Envelope2.WritePaddedBits(output, PrimePBuffer.GetBytes(), PrimePBuffer.GetLength());
                    Envelope2.WritePaddedBits(output, PrimeQBuffer.GetBytes(), PrimeQBuffer.GetLength());
                    Envelope2.WritePaddedBits(output, GeneratorBuffer.GetBytes(), GeneratorBuffer.GetLength());
                    Envelope2.WritePaddedBits(output, PublicYBuffer.GetBytes(), PublicYBuffer.GetLength());
                    break;
                default:
                    ByteBuffer6 message = new ByteBuffer6();
                    message.AppendText(MelmeTro.core.ConnectionOption.DecodeString(6, 1116077102, 5));
                    message.AppendText(CryptoHelpers2.LookupCharName(Flags6));
                    // By the time this throws, the version, time and algorithm have already been
                    // appended to output.
                    throw new AppException(109, message.GetText());
            }
        }

        protected internal override void OnStart()
        {
            packetVersion = ReadValue(1);
            ValidateVersion(packetVersion);
            creationTime = ReadMilliseconds();
            if (packetVersion == 2 || packetVersion == 3)
                validityDays = ReadValue(2);

            // Flags6 is assigned directly rather than through SetFlags, so parsing does not
            // trigger base.BeginRead().
            Flags6 = (byte)ReadValue(1);
            // For an algorithm not listed, no numbers are read and no error is raised, so the
            // buffers keep their earlier contents.
            switch (Flags6)
            {
                case 1:
                case 2:
                case 3:
                    // Each buffer is cleared before WriteTo fills it, so a parsed packet never
                    // mixes with earlier values. The fill order matches OnBufferReady.
                    ModulusBuffer.Clear();
                    ExponentBuffer.Clear();
                    WriteTo(ModulusBuffer);
                    WriteTo(ExponentBuffer);
                    break;
                case 16:
                    PrimePBuffer.Clear();
                    GeneratorBuffer.Clear();
                    PublicYBuffer.Clear();
                    WriteTo(PrimePBuffer);
                    WriteTo(GeneratorBuffer);
                    WriteTo(PublicYBuffer);
                    break;
                case 17:
                    PrimePBuffer.Clear();
                    PrimeQBuffer.Clear();
                    GeneratorBuffer.Clear();
                    PublicYBuffer.Clear();
                    WriteTo(PrimePBuffer);
                    WriteTo(PrimeQBuffer);
                    WriteTo(GeneratorBuffer);
                    WriteTo(PublicYBuffer);
                    break;
            }
        }

        public override string ToString()
        {
            base.ToString();
            // The text is appended to base.Output after base.ToString() runs; that call's return
            // value is not used.
            base.Output.AppendText(ResponseParser.DecodeStringAlternate(3, 333563937, 'ª'));

            ByteBuffer6 buffer = new ByteBuffer6();
            // WriteStateTo and WriteSignature both validate the version, so ToString throws for an
            // invalid one. The fingerprint may also be computed and cached here.
            WriteStateTo(buffer);
            CryptoHelpers2.WriteEncodedBlock(buffer.GetBytes(), buffer.GetLength(), base.Output);
            base.Output.AppendText(ResponseParser.DecodeStringFromTable(2, 851905929, 'Á'));

            // The buffer is cleared and reused, so the fingerprint is not appended after the key
            // id bytes.
            buffer.Clear();
            WriteSignature(buffer);
            CryptoHelpers2.WriteEncodedBlock(buffer.GetBytes(), buffer.GetLength(), base.Output);
            base.Output.AppendText(ResponseParser.DecodeStringFromTable(4, 851906399, '\u0017'));

            base.Output.AppendNumber(BeginRead());
            base.Output.AppendText(MelmeTro.Formatters.toitalic.DecodeString(991506523, 'E', 1));
            CryptoHelpers2.WriteTimestampValue(GetMode(), nsoftware.IPWorks.ECertMgr.DecodeString(10, 6, 675232931), base.Output);

            // The validity is shown only for versions 2 and 3, matching the packet layout.
            if (BeginRead() == 2 || BeginRead() == 3)
            {
                base.Output.AppendText(ResponseParser.DecodeStringFromTable(6, 851905938, 'Y'));
                base.Output.AppendNumber(GetQuoteString());
            }

            base.Output.AppendText(MelmeTro.core.MIMEPart.DecodeString(null, 0, '\u0085', 279026283));
            base.Output.AppendText(CryptoHelpers2.LookupCharName(Process()));

            byte algorithm = Process();
            switch (algorithm)
            {
                case 1:
                case 2:
                case 3:
                    base.Output.AppendText(ResponseParser.DecodeStringAlternate(0, 333564890, '¥'));
                    CryptoHelpers2.WriteEncodedBlock(IsMarked(), Reset(), base.Output);
                    base.Output.AppendText(MelmeTro.core.MIMEPart.DecodeString(null, 5, 'X', 279026301));
                    CryptoHelpers2.WriteEncodedBlock(GetHeaderSeparator(), GetOsMajorVersion(), base.Output);
                    break;
                case 16:
                    base.Output.AppendText(StringResolver.DecodeString(1L, null, 994114238, 6));
                    CryptoHelpers2.WriteEncodedBlock(BeginWrite(), GetPrimePLength(), base.Output);
                    base.Output.AppendText(TDS.Core.TDS_Token.DecodeCachedString(typeof(Community.CsharpSqlite.Sqlite3.SubProgram), 3, 1094149240));
                    CryptoHelpers2.WriteEncodedBlock(GetGenerator(), GetGeneratorLength(), base.Output);
                    base.Output.AppendText(ResponseParser.DecodeStringAlternate(3, 333564864, '°'));
                    CryptoHelpers2.WriteEncodedBlock(GetPublicY(), GetPublicYLength(), base.Output);
                    break;
                case 17:
                    base.Output.AppendText(StringResolver.DecodeString(13L, null, 994114233, 1));
                    CryptoHelpers2.WriteEncodedBlock(BeginWrite(), GetPrimePLength(), base.Output);
                    base.Output.AppendText(MelmeTro.Formatters.toitalic.DecodeString(991506810, '°', 2));
                    CryptoHelpers2.WriteEncodedBlock(GetPrimeQ(), GetPrimeQLength(), base.Output);
                    base.Output.AppendText(TDS.Core.TDS_Token.DecodeCachedString(typeof(ProviderOptions2), 7, 1094149244));
                    CryptoHelpers2.WriteEncodedBlock(GetGenerator(), GetGeneratorLength(), base.Output);
                    base.Output.AppendText(ResponseParser.DecodeStringAlternate(8, 333564875, '\u0013'));
                    CryptoHelpers2.WriteEncodedBlock(GetPublicY(), GetPublicYLength(), base.Output);
                    break;
                // Unlike ReadKeyParameters and OnBufferReady, an unknown algorithm does not throw
                // here; a fixed text is appended instead.
                default:
                    base.Output.AppendText(ResponseParser.DecodeStringFromTable(3, 851906176, '/'));
                    break;
            }

            // Returns the whole text accumulated in base.Output, not only the part appended by
            // this method.
            return base.Output.GetText();
        }
    }
}
