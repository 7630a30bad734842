/*
 * Signs and verifies with DSA over BigNumber4 arithmetic, keeping the domain values p, q, g and
 * the private x as instance state beside the public Y. A key comes either from ImportParameters or
 * from GenerateKeyPair, which ExportParameters runs on demand when no g is set. CreateSignature
 * and VerifySignature throw until g is present, and signing also needs x. Output is raw r then s,
 * or a DER-style SEQUENCE of two INTEGERs, chosen by SignatureFormat; verification accepts either
 * shape by probing with IsDerSignature. The Sign and Verify helpers hash with Hasher or check a
 * hash name before reaching these two core methods.
 */
using System;
using System.Security.Cryptography;

namespace DataAccess {
    internal sealed class ManagedDsa : DsaBase {
        /// <summary>
        /// Shared constant set in the static constructor; it is the base for the power-of-two
        /// bounds in GenerateKeyPair and the first h tried there.
        /// </summary>
        private static BigNumber4 Two;
        /// <summary>
        /// p, q, g and x stay null until ImportParameters or GenerateKeyPair sets them;
        /// ImportParameters and GenerateKeyPair each set g together with p and q, so a non-null g
        /// implies p and q are usable.
        /// </summary>
        private BigNumber4 p;
        private BigNumber4 q;
        private BigNumber4 g;
        private BigNumber4 x;

        public ManagedDsa() : this(false) {
        }

        /// <summary>
        /// CheckKeySize is read only by ImportParameters. The default size of 1024 bits makes
        /// GenerateKeyPair pick a 160-bit q, and SignatureFormat 0 selects the raw r-then-s layout.
        /// </summary>
        public ManagedDsa(bool checkKeySize) {
            Hasher = new Sha1Hasher2();
            p = null;
            q = null;
            g = null;
            Y = null;
            x = null;
            Seed = null;
            SignatureFormat = 0;
            CheckKeySize = checkKeySize;
            LegalKeySizesValue = new KeySizes[] { new KeySizes(512, 4096, 64) };
            KeySizeValue = 1024;
        }

        /// <summary>
        /// Computes r = (g^k mod p) mod q and s = k^-1 (m + x r) mod q with a fresh random k, where
        /// m is the hash read as an unsigned magnitude.
        /// </summary>
        public override byte[] CreateSignature(byte[] hash) {
            if (hash == null) {
                throw new ArgumentNullException(ReturnValueCommand.DecodeTableEntry(1079441897, 15, 1, 12L));
            }
            if (g == null) {
                throw new CryptographicException(ReturnValueCommand.DecodeTableEntry(1079441936, 7, 2, 1L));
            }
            if (x == null) {
                throw new CryptographicException(ReturnValueCommand.DecodeTableEntry(1079441934, 16, 2, 6L));
            }
            // Byte width of q, using integer division: a 160-bit q gives 20, a 256-bit q gives 32.
            int length = q.BitLength() / 8;
            byte[] rBytes;
            byte[] sBytes;
            while (true) {
                BigNumber4 k;
                // Rejection sampling keeps k in 1 to q-1; a draw of zero or of q or more is
                // discarded and redrawn.
                do {
                    k = new BigNumber4(1, CryptoHelper.CreateRandomBytes(length));
                } while (k.Equals(BigNumber4.Zero) || k.CompareTo(q) >= 0);
                BigNumber4 m = new BigNumber4(1, hash);
                BigNumber4 r = g.ModPow(k, p).Mod(q);
                BigNumber4 kInverse = k.ModInverse(q);
                BigNumber4 sum = m.Add(x.Multiply(r));
                BigNumber4 s = kInverse.Multiply(sum).Mod(q);
                rBytes = CryptoHelper.GetUnsignedBytes(r);
                sBytes = CryptoHelper.GetUnsignedBytes(s);
                // Keeps looping until both r and s fill exactly length bytes, so the raw format is
                // always two equal halves that VerifySignature can split at q's width. With a
                // 160-bit q, length is 20 and a raw signature is 40 bytes.
                if (rBytes.Length == length && sBytes.Length == length) {
                    break;
                }
            }
            byte[] signature;
            // Raw layout: r's bytes immediately followed by s's bytes, with no header.
            if (SignatureFormat == 0) {
                signature = new byte[rBytes.Length + sBytes.Length];
                TimeHelper.CopyBlock(rBytes, 0, signature, 0, rBytes.Length);
                TimeHelper.CopyBlock(sBytes, 0, signature, rBytes.Length, sBytes.Length);
            } else if (SignatureFormat == 1) {
                // DER layout is 0x30, content length, 0x02, r length, r, 0x02, s length, s, so six
                // header bytes; with 20-byte halves the array is 46 bytes and the content length
                // byte is 44.
                signature = new byte[rBytes.Length + sBytes.Length + 6];
                int index = 0;
                signature[index++] = 48;
                signature[index++] = (byte)(rBytes.Length + sBytes.Length + 4 & 255);
                signature[index++] = 2;
                signature[index++] = (byte)(rBytes.Length & 255);
                TimeHelper.CopyBlock(rBytes, 0, signature, index, rBytes.Length);
                index += rBytes.Length;
                signature[index++] = 2;
                signature[index++] = (byte)(sBytes.Length & 255);
                TimeHelper.CopyBlock(sBytes, 0, signature, index, sBytes.Length);
            } else {
                // Any SignatureFormat other than 0 or 1 is rejected.
                throw new CryptographicException(ReturnValueCommand.DecodeTableEntry(1079442004, 15, 5, 9L));
            }
            return signature;
        }

        /// <summary>
        /// Builds fresh domain values and a key pair for KeySizeValue, writing p, q, g, x and Y
        /// directly into the instance.
        /// </summary>
        private void GenerateKeyPair() {
            int qBits;
            Random random = new CryptoRandom();
            // A size outside 512 to 4096 or not a multiple of 64 does not throw here; it just
            // falls back to a 160-bit q, while KeySizeValue still sets p's bit range below.
            bool invalidSize = KeySizeValue < 512 || KeySizeValue > 4096 || KeySizeValue % 64 != 0;
            // q width follows the key size: below 2048 gives 160, 2048 to 3071 gives 224, 3072 and
            // up gives 256; for example 2048 yields 224.
            if (invalidSize || KeySizeValue < 2048) {
                qBits = 160;
            } else if (KeySizeValue < 3072) {
                qBits = 224;
            } else {
                qBits = 256;
            }
            // Bounds of a qBits-bit number, 2^(qBits-1) to 2^qBits - 1; the p bounds below do the
            // same for KeySizeValue bits.
            BigNumber4 qMin = Two.Pow(qBits - 1);
            BigNumber4 qMax = Two.Pow(qBits).Subtract(BigNumber4.One);
            BigNumber4 pMin = Two.Pow(KeySizeValue - 1);
            BigNumber4 pMax = Two.Pow(KeySizeValue).Subtract(BigNumber4.One);
            // q is drawn within its bounds, then p within its own bounds with q passed in; a null
            // p discards that q and both are drawn again.
            do {
                q = CryptoHelper.ModPowBlinded(qMin, qMax, BigNumber4.Zero, BigNumber4.One, random);
                p = CryptoHelper.ModPowBlinded(pMin, pMax, BigNumber4.One, q, random);
            } while (p == null);
            // g = h^((p-1)/q) mod p, trying h = 2, 3, and so on until g exceeds 1; the search also
            // stops once h reaches p-1.
            BigNumber4 h = Two;
            BigNumber4 exponent = p.Subtract(BigNumber4.One).Divide(q);
            while (true) {
                g = h.ModPow(exponent, p);
                if (g.CompareTo(BigNumber4.One) > 0) {
                    break;
                }
                h = h.Add(BigNumber4.One);
                if (h.CompareTo(p.Subtract(BigNumber4.One)) >= 0) {
                    break;
                }
            }
            // x is drawn as a qBits-bit random value and redrawn unless 0 < x < q.
            do {
                x = new BigNumber4(qBits, random);
            } while (x.CompareTo(BigNumber4.Zero) <= 0 || x.CompareTo(q) >= 0);
            // The public key Y is g^x mod p.
            Y = g.ModPow(x, p);
        }

        /// <summary>
        /// Each value is exported as its unsigned byte magnitude; X is included only when
        /// includePrivateParameters is true.
        /// </summary>
        public override DSAParameters ExportParameters(bool includePrivateParameters) {
            if (g == null) {
                GenerateKeyPair();
            }
            DSAParameters parameters = default(DSAParameters);
            parameters.P = CryptoHelper.GetUnsignedBytes(p);
            parameters.Q = CryptoHelper.GetUnsignedBytes(q);
            parameters.G = CryptoHelper.GetUnsignedBytes(g);
            if (Y != null) {
                parameters.Y = CryptoHelper.GetUnsignedBytes(Y);
            }
            if (includePrivateParameters) {
                parameters.X = CryptoHelper.GetUnsignedBytes(x);
            }
            return parameters;
        }

        /// <summary>
        /// Validation requires a nonzero P, a nonzero Q, a G, and at least one of Y or X; anything
        /// less throws before any field changes.
        /// </summary>
        public override void ImportParameters(DSAParameters parameters) {
            BigNumber4 prime = null;
            BigNumber4 subprime = null;
            bool valid = false;
            if (parameters.P != null) {
                prime = new BigNumber4(1, parameters.P);
                if (prime.Signum() != 0 && parameters.Q != null) {
                    subprime = new BigNumber4(1, parameters.Q);
                    valid = subprime.Signum() != 0 && parameters.G != null && (parameters.Y != null || parameters.X != null);
                }
            }
            if (!valid) {
                throw new CryptographicException(DaemonDataSourceFactory.ResolveName('Ü', 4, 1485170930, typeof(MelmeTro.core.CoreTypeConverter)));
            }
            // The key-size check runs only when CheckKeySize is set and p's bit length is not in
            // LegalKeySizesValue.
            if (CheckKeySize && !CryptoHelper.IsValidKeySize(LegalKeySizesValue, prime.BitLength())) {
                CryptoHelper.ValidateKeySizes(LegalKeySizesValue);
            }
            // KeySizeValue becomes p's actual bit length, so an imported 2048-bit p reports 2048
            // regardless of the previous size.
            KeySizeValue = prime.BitLength();
            p = prime;
            q = subprime;
            g = new BigNumber4(1, parameters.G);
            // Y and X are each replaced only when supplied; a Y left out is derived from a
            // supplied X.
            if (parameters.Y != null) {
                Y = new BigNumber4(1, parameters.Y);
            }
            if (parameters.X != null) {
                x = new BigNumber4(1, parameters.X);
                if (parameters.Y == null) {
                    Y = g.ModPow(x, p);
                }
            }
        }

        /// <summary>
        /// Signs the whole buffer; a null buffer fails on buffer.Length with a
        /// NullReferenceException.
        /// </summary>
        public byte[] SignBuffer(byte[] buffer) {
            return SignSegment(buffer, 0, buffer.Length);
        }

        /// <summary>
        /// Hashes only the count bytes starting at offset with Hasher, then signs that digest.
        /// </summary>
        public byte[] SignSegment(byte[] buffer, int offset, int count) {
            return CreateSignature(Hasher.ComputeHash(buffer, offset, count));
        }

        /// <summary>
        /// The name only gates the call: it must be non-null and equal one of the listed names. The
        /// hash itself is signed exactly as given, never rehashed.
        /// </summary>
        public byte[] SignWithHashName(byte[] hash, string hashName) {
            if (hash == null) {
                throw new ArgumentNullException(ReturnValueCommand.DecodeTableEntry(1079441902, 12, 6, 11L));
            }
            bool supported = hashName != null && (hashName.Equals(ReturnValueCommand.DecodeTableEntry(1079448485, 27, 6, 11L))
                || hashName.Equals(MelmeTro.core.MIMEPart.DecodeString(null, 5, 'Ë', 278921411))
                || hashName.Equals(ResponseParser.DecodeStringAlternate(8, 333546381, '¦'))
                || hashName.Equals(TDS.Core.TDS_Token.DecodeCachedString(typeof(Community.CsharpSqlite.Sqlite3.PgFreeslot), 7, 1094128500))
                || hashName.Equals(nsoftware.IPWorks.ECertMgr.DecodeString(9, 3, 675225981))
                || hashName.Equals(MelmeTro.core.ConnectionOption.DecodeString(3, 1116045374, 5))
                || hashName.Equals(MelmeTro.Formatters.toitalic.DecodeString(991511225, 'õ', 3))
                || hashName.Equals(ResponseParser.DecodeStringFromTable(0, 851926527, 'J'))
                || hashName.Equals(DaemonDataSourceFactory.ResolveName('V', 2, 1485170892, typeof(RemoteFileStream)))
                || hashName.Equals(StringResolver.DecodeString(14L, null, 994136246, 3))
                || hashName.Equals(StringResolver.DecodeString(3L, null, 994126763, 4)));
            if (!supported) {
                throw new CryptographicException(MelmeTro.Formatters.toitalic.DecodeString(991511216, '\u0095', 5));
            }
            return CreateSignature(hash);
        }

        /// <summary>
        /// Hashes data with the same Hasher the Sign helpers use, then verifies against that
        /// digest.
        /// </summary>
        public bool VerifyDataDefaultHash(byte[] data, byte[] signature) {
            return VerifySignature(Hasher.ComputeHash(data), signature);
        }

        /// <summary>
        /// Applies the same name gate as SignWithHashName; the name does not affect verification
        /// itself.
        /// </summary>
        public bool VerifyWithHashName(byte[] hash, string hashName, byte[] signature) {
            if (hash == null) {
                throw new ArgumentNullException(ReturnValueCommand.DecodeTableEntry(1079441896, 18, 0, 0L));
            }
            bool supported = hashName != null && (hashName.Equals(ReturnValueCommand.DecodeTableEntry(1079448486, 23, 5, 1L))
                || hashName.Equals(MelmeTro.core.MIMEPart.DecodeString(null, 5, 'l', 278921411))
                || hashName.Equals(ResponseParser.DecodeStringAlternate(4, 333546369, 'O'))
                || hashName.Equals(TDS.Core.TDS_Token.DecodeCachedString(typeof(NullDbInfo), 8, 1094128507))
                || hashName.Equals(nsoftware.IPWorks.ECertMgr.DecodeString(12, 6, 675225976))
                || hashName.Equals(MelmeTro.core.ConnectionOption.DecodeString(5, 1116045374, 5))
                || hashName.Equals(MelmeTro.Formatters.toitalic.DecodeString(991511228, 'Ê', 6))
                || hashName.Equals(ResponseParser.DecodeStringFromTable(8, 851926519, 'È'))
                || hashName.Equals(DaemonDataSourceFactory.ResolveName(' ', 3, 1485170893, typeof(TDS.Core.TDS_DONE)))
                || hashName.Equals(StringResolver.DecodeString(9L, null, 994136246, 3))
                || hashName.Equals(StringResolver.DecodeString(6L, null, 994126760, 7)));
            if (!supported) {
                throw new CryptographicException(MelmeTro.Formatters.toitalic.DecodeString(991511221, 'U', 0));
            }
            return VerifySignature(hash, signature);
        }

        /// <summary>
        /// Checks w = s^-1 mod q, u1 = m w mod q, u2 = r w mod q, and accepts when (g^u1 Y^u2 mod
        /// p) mod q equals r.
        /// </summary>
        public override bool VerifySignature(byte[] hash, byte[] signature) {
            if (hash == null) {
                throw new ArgumentNullException(ReturnValueCommand.DecodeTableEntry(1079441903, 11, 7, 8L));
            }
            if (signature == null) {
                throw new ArgumentNullException(ResponseParser.DecodeStringAlternate(8, 333546426, '6'));
            }
            if (g == null) {
                throw new CryptographicException(ReturnValueCommand.DecodeTableEntry(1079441946, 2, 8, 14L));
            }
            // A signature shorter than the hash is refused outright; with a 20-byte hash, any
            // signature under 20 bytes returns false.
            if (signature.Length < hash.Length) {
                return false;
            }
            byte[] rBytes;
            byte[] sBytes;
            // Both formats come in on the same input; a DER-shaped signature is parsed by its
            // tags, anything else is split at q's width as raw r followed by s.
            if (IsDerSignature(signature)) {
                // Byte 1 is the declared content length and byte 3 is r's length, with r starting
                // at byte 4.
                int totalLength = signature[1];
                int index = 3;
                rBytes = new byte[signature[index++]];
                TimeHelper.CopyBlock(signature, index, rBytes, 0, rBytes.Length);
                // The extra 1 skips the second INTEGER tag, which IsDerSignature has already
                // checked.
                index += rBytes.Length + 1;
                int sLength = signature[index++];
                if (sLength <= 0) {
                    return false;
                }
                sBytes = new byte[sLength];
                TimeHelper.CopyBlock(signature, index, sBytes, 0, sBytes.Length);
                // The declared content length must equal r plus s plus four header bytes, matching
                // what CreateSignature writes in format 1.
                if (totalLength != sBytes.Length + rBytes.Length + 4) {
                    return false;
                }
            } else {
                // The raw form is taken as r in the first q-width bytes and s in the rest, as
                // CreateSignature writes them.
                int rLength = q.BitLength() / 8;
                rBytes = new byte[rLength];
                TimeHelper.CopyBlock(signature, 0, rBytes, 0, rLength);
                int sLength = signature.Length - rLength;
                // A raw signature no longer than q's byte width leaves no bytes for s and fails.
                if (sLength <= 0) {
                    return false;
                }
                sBytes = new byte[sLength];
                TimeHelper.CopyBlock(signature, rLength, sBytes, 0, signature.Length - rLength);
            }
            BigNumber4 r = new BigNumber4(1, rBytes);
            BigNumber4 s = new BigNumber4(1, sBytes);
            // Both r and s must lie strictly between 0 and q; values outside that range are
            // refused before any modular arithmetic.
            if (BigNumber4.Zero.CompareTo(r) >= 0 || q.CompareTo(r) <= 0) {
                return false;
            }
            if (BigNumber4.Zero.CompareTo(s) >= 0 || q.CompareTo(s) <= 0) {
                return false;
            }
            BigNumber4 m = new BigNumber4(1, hash);
            BigNumber4 w = s.ModInverse(q);
            BigNumber4 u1 = m.Multiply(w).Mod(q);
            BigNumber4 u2 = r.Multiply(w).Mod(q);
            BigNumber4 v1 = g.ModPow(u1, p);
            BigNumber4 v2 = Y.ModPow(u2, p);
            BigNumber4 v = v1.Multiply(v2).Mod(p).Mod(q);
            return v.Equals(r);
        }

        /// <summary>
        /// DSA only signs, so no key exchange algorithm is reported.
        /// </summary>
        public override string KeyExchangeAlgorithm {
            get {
                return null;
            }
        }

        public override string SignatureAlgorithm {
            get {
                return ResponseParser.DecodeStringFromTable(7, 851926401, '´');
            }
        }

        /// <summary>
        /// The finalizer calls Dispose(false), and Dispose releases nothing because the instance
        /// holds only managed values.
        /// </summary>
        ~ManagedDsa() {
            Dispose(false);
        }

        protected override void Dispose(bool disposing) {
        }

        /// <summary>
        /// Checks the shape only: at least 6 bytes, a 0x30 tag, a declared length that fits the
        /// array, a 0x02 tag, then a second 0x02 tag after r whose length byte and s bytes fit in
        /// the array.
        /// </summary>
        private static bool IsDerSignature(byte[] signature) {
            if (signature == null || signature.Length < 6) {
                return false;
            }
            int index = 0;
            if (signature[index++] != 48) {
                return false;
            }
            if (index + (signature[index++] & 255) > signature.Length) {
                return false;
            }
            if (signature[index++] != 2) {
                return false;
            }
            // Jumps past r's length byte and r's content so index lands on the tag that should
            // open s.
            index += (signature[index] & 255) + 1;
            if (index >= signature.Length) {
                return false;
            }
            if (signature[index++] != 2) {
                return false;
            }
            // The s length byte must exist and its declared bytes must end within the array.
            return index < signature.Length && index + (signature[index] & 255) < signature.Length;
        }

        /// <summary>
        /// RegisterResourceResolver runs before Two is set, so it has run before any instance
        /// exists.
        /// </summary>
        static ManagedDsa() {
            QueryNormalizer2.RegisterResourceResolver();
            Two = BigNumber4.ValueOf(2L);
        }

        /// <summary>
        /// A Random whose every draw comes from RandomNumberGenerator, so the BigNumber4 values and
        /// helper draws in GenerateKeyPair take cryptographic bytes.
        /// </summary>
        private sealed class CryptoRandom : Random {
            private readonly RandomNumberGenerator generator = RandomNumberGenerator.Create();

            protected override double Sample() {
                byte[] buffer = new byte[8];
                generator.GetBytes(buffer);
                // The top 53 of 64 random bits divided by 2^53 give a double in [0, 1), the full
                // precision a double can hold.
                return (BitConverter.ToUInt64(buffer, 0) >> 11) / (double)(1UL << 53);
            }

            public override int Next() {
                // Scales the sample to 0 up to int.MaxValue - 1, since Sample never reaches 1.
                return (int)(Sample() * int.MaxValue);
            }

            /// <summary>
            /// Fills the buffer straight from the generator, bypassing Sample.
            /// </summary>
            public override void NextBytes(byte[] buffer) {
                generator.GetBytes(buffer);
            }
        }
    }
}
