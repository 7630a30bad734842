/*
 * Implements DSA key generation, signing and verification over big integers. The domain prime p
 * and generator g live in the shared HashState object (Primary and Secondary) together with a
 * SHA-1 hasher and a candidate counter, while q, y and x are held in fields; a null Secondary
 * means no key is loaded yet. Keys come from ImportParameters, from GenerateParameters (run on
 * demand by ExportParameters) or from the seeded GenerateParametersFips (run through GetParameters
 * with useSeed), and ResetKey clears them again. CreateSignature emits r and s raw or DER-wrapped
 * according to SignatureFormat, and VerifySignature accepts both layouts, telling them apart with
 * IsDerEncoded.
 */
using System;
using System.Security.Cryptography;

namespace DataAccess
{
    internal sealed class DsaKeyOperations
        : IDsaCipher
    {
        /// <summary>
        /// Set once in the static constructor; two is the base for every power of two used below,
        /// and twoPow160 is the modulus for 160-bit seed arithmetic in the seeded generation.
        /// </summary>
        private static BigNumber two;
        private static BigNumber twoPow160;
        /// <summary>
        /// The subprime q; signatures, private values and exponents are all reduced modulo this
        /// value.
        /// </summary>
        private BigNumber subprime;
        /// <summary>
        /// The public value y = g^x mod p, either imported or derived from the private value.
        /// </summary>
        private BigNumber publicKey;
        /// <summary>
        /// Holds p (Primary), g (Secondary), the hasher used by seeded generation and Index, the
        /// count of p candidates tried for the current q. CreateSignature, VerifySignature,
        /// ExportParameters and GetParameters all test Secondary for null to decide whether a key
        /// exists.
        /// </summary>
        private ColumnCollector.HashState domain;

        public DsaKeyOperations()
            : this(false)
        {
        }

        /// <summary>
        /// Starts with no key, then applies checkKeySize; legal key sizes are 512 to 4096 bits in
        /// steps of 64, with 1024 as the default size used by generation.
        /// </summary>
        public DsaKeyOperations(bool checkKeySize)
        {
            domain = new ColumnCollector.HashState();
            domain.Index = 0;
            domain.Hasher = new Sha1Algorithm();
            domain.Primary = null;
            subprime = null;
            domain.Secondary = null;
            publicKey = null;
            PrivateValue = null;
            base.Seed = null;
            base.CheckKeySize = false;
            base.SignatureFormat = 0;
            base.CheckKeySize = checkKeySize;
            KeySizes[] legalSizes = new KeySizes[1];
            legalSizes[0] = new KeySizes(512, 4096, 64);
            LegalKeySizesValue = legalSizes;
            KeySizeValue = 1024;
        }

        /// <summary>
        /// 0 selects raw r followed by s, 1 selects a DER SEQUENCE of two INTEGERs; any other value
        /// makes CreateSignature throw after the signature values are computed.
        /// </summary>
        public void SetSignatureFormat(int format)
        {
            base.SignatureFormat = format;
        }

        /// <summary>
        /// Needs g and the private value loaded; the hash bytes are read as one unsigned big-endian
        /// integer and used whole, with no truncation to the size of q.
        /// </summary>
        public override byte[] CreateSignature(byte[] hash)
        {
            if (hash == null)
            {
                throw new ArgumentNullException(ReturnValueCommand.DecodeTableEntry(1079441899, 2, 3, 3L));
            }
            if (domain.Secondary == null)
            {
                throw new CryptographicException(ReturnValueCommand.DecodeTableEntry(1079441941, 9, 7, 9L));
            }
            if (PrivateValue == null)
            {
                throw new CryptographicException(ReturnValueCommand.DecodeTableEntry(1079441928, 7, 4, 6L));
            }

            int length;
            byte[] rBytes;
            byte[] sBytes;
            // Each attempt repeats until r and s both encode to exactly length bytes, so a raw
            // signature has a fixed width; for a 160-bit q, length is 20 and the raw signature is
            // 40 bytes.
            do
            {
                length = subprime.BitLength() / 8;
                BigNumber k;
                do
                {
                    // k is drawn from length random bytes as an unsigned number and redrawn while
                    // it is zero or not below q, so it always lies in [1, q).
                    k = new BigNumber(1, CryptoHelpers.CreateRandomBytes(length) as byte[]);
                }
                while (CbcCipher.ObjectsEqual<object, object>(k, BigNumber.Zero, 545, 523) || k.CompareTo(subprime) >= 0);

                BigNumber hashValue = new BigNumber(1, hash);
                // Standard DSA: r = (g^k mod p) mod q and s = k^-1 (H + x r) mod q.
                BigNumber r = domain.Secondary.ModPow(k, domain.Primary).Mod(subprime);
                BigNumber inverse = k.ModInverse(subprime);
                BigNumber sum = hashValue.Add(PrivateValue.Multiply(r));
                BigNumber s = inverse.Multiply(sum).Mod(subprime);
                rBytes = CryptoHelpers.GetBytesFromBigInt(r);
                sBytes = CryptoHelpers.GetBytesFromBigInt(s);
            }
            while (rBytes.Length != length || sBytes.Length != length);

            byte[] signature;
            if (base.SignatureFormat == 0)
            {
                // Raw layout: r at offset 0 and s right after it, both of the same fixed length.
                signature = new byte[rBytes.Length + sBytes.Length];
                ByteArrayBridge.CopyArray<Array, Array>(rBytes, 0, signature, 0, rBytes.Length, 1, 70);
                ByteArrayBridge.CopyArray<Array, Array>(sBytes, 0, signature, rBytes.Length, sBytes.Length, 891, 828);
            }
            else if (base.SignatureFormat == 1)
            {
                // DER layout adds six header bytes: 0x30 with the content length r+s+4 (two
                // INTEGER headers of two bytes each), then 0x02, len, r and 0x02, len, s. For
                // 20-byte values that gives 30 2C 02 14 r 02 14 s, 46 bytes in all. Each length is
                // a single byte, so only the short length form is written.
                signature = new byte[rBytes.Length + sBytes.Length + 6];
                int offset = 0;
                signature[offset++] = 48;
                signature[offset++] = (byte)(rBytes.Length + sBytes.Length + 4 & 255);
                signature[offset++] = 2;
                signature[offset++] = (byte)(rBytes.Length & 255);
                ByteArrayBridge.CopyArray<Array, Array>(rBytes, 0, signature, offset, rBytes.Length, 1, 70);
                offset += rBytes.Length;
                signature[offset++] = 2;
                signature[offset++] = (byte)(sBytes.Length & 255);
                ByteArrayBridge.CopyArray<Array, Array>(sBytes, 0, signature, offset, sBytes.Length, 45, 106);
            }
            else
            {
                throw new CryptographicException(ReturnValueCommand.DecodeTableEntry(1079442001, 16, 0, 5L));
            }
            return signature;
        }

        /// <summary>
        /// Generates a fresh key without a seed. The size of q follows the key size: below 2048
        /// bits gives 160, 2048 to 3071 gives 224, and 3072 or more gives 256; a size outside the
        /// legal range also falls back to 160. For example, 1024 gives 160 and 3072 gives 256.
        /// </summary>
        private void GenerateParameters()
        {
            int subprimeBits;
            Random random = new CryptoRandom();
            bool invalidSize = KeySizeValue < 512 || KeySizeValue > 4096 || KeySizeValue % 64 != 0;
            if (invalidSize || KeySizeValue < 2048)
            {
                subprimeBits = 160;
            }
            else if (KeySizeValue < 3072)
            {
                subprimeBits = 224;
            }
            else
            {
                subprimeBits = 256;
            }

            // These bounds give q exactly subprimeBits bits and p exactly KeySizeValue bits,
            // because each range starts at 2^(n-1) and ends at 2^n - 1.
            BigNumber subprimeMin = two.Pow(subprimeBits - 1);
            BigNumber subprimeMax = two.Pow(subprimeBits).Subtract(BigNumber.One);
            BigNumber primeMin = two.Pow(KeySizeValue - 1);
            BigNumber primeMax = two.Pow(KeySizeValue).Subtract(BigNumber.One);
            // q is generated first and then passed in when p is generated; whenever no p comes
            // back, a whole new q is drawn.
            do
            {
                subprime = CryptoHelpers.GenerateKeyPart(subprimeMin, subprimeMax, BigNumber.Zero, BigNumber.One, random);
                domain.Primary = CryptoHelpers.GenerateKeyPart(primeMin, primeMax, BigNumber.One, subprime, random);
            }
            while (domain.Primary == null);

            // Tries h = 2, 3, ... and takes g = h^((p-1)/q) mod p as soon as it exceeds 1; the
            // search stops without a new value once h reaches p-1.
            BigNumber generator = two;
            BigNumber exponent = domain.Primary.Subtract(BigNumber.One).Divide(subprime);
            while (generator.CompareTo(domain.Primary.Subtract(BigNumber.One)) < 0)
            {
                domain.Secondary = generator.ModPow(exponent, domain.Primary);
                if (domain.Secondary.CompareTo(BigNumber.One) > 0)
                {
                    break;
                }
                generator = generator.Add(BigNumber.One);
            }

            // x has subprimeBits random bits and is redrawn until 0 < x < q, after which y is
            // derived from it.
            do
            {
                PrivateValue = new BigNumber(subprimeBits, random);
            }
            while (PrivateValue.CompareTo(BigNumber.Zero) <= 0 || PrivateValue.CompareTo(subprime) >= 0);
            publicKey = domain.Secondary.ModPow(PrivateValue, domain.Primary);
        }

        /// <summary>
        /// Seeded generation with a 160-bit q. Each pass draws a random 20-byte seed and keeps it
        /// in Seed. A q that fails the primality test discards the seed. A q that passes gets up to
        /// 4096 tries at p, each built from hashes of seed offsets; if none is prime, a new seed is
        /// drawn.
        /// </summary>
        private void GenerateParametersFips()
        {
            Random random = new CryptoRandom();
            byte[] seed = new byte[20];
            bool found = false;
            while (!found)
            {
                RandomFillWriter.FillRandom<Random>(random, seed, 51, 37);
                base.Seed = new BigNumber(1, seed);
                // The second hash input is seed+1 reduced modulo 2^160, so the XOR combines two
                // neighbouring seeds.
                byte[] nextSeed = CryptoHelpers.GetBytesFromBigInt(base.Seed.Add(BigNumber.One).Mod(twoPow160));
                byte[] seedHash = MelmeTro.Formatters.md5hash.ComputeHash<HashAlgorithm>(domain.Hasher, seed, 58, 106);
                byte[] nextHash = MelmeTro.Formatters.md5hash.ComputeHash<HashAlgorithm>(domain.Hasher, nextSeed, 321, 273);
                byte[] candidate = new byte[20];
                for (int i = 0; i < candidate.Length; i++)
                {
                    candidate[i] = (byte)(seedHash[i] ^ nextHash[i]);
                }
                // Setting the top bit makes the candidate exactly 160 bits long; setting the low
                // bit makes it odd before the primality test.
                candidate[0] |= 128;
                candidate[19] |= 1;
                subprime = new BigNumber(1, candidate);
                if (!subprime.IsProbablePrime(20))
                {
                    continue;
                }

                // With L = KeySizeValue, L-1 bits are split into full 160-bit hash blocks plus a
                // remainder. For L = 1024: 1023 = 6*160 + 63, so blockCount is 6 and remainderBits
                // is 63, giving seven hashes per candidate.
                int offset = 2;
                int blockCount = (KeySizeValue - 1) / 160;
                int remainderBits = (KeySizeValue - 1) % 160;
                domain.Index = 0;
                while (domain.Index < 4096)
                {
                    BigNumber value = null;
                    // Each block hashes Seed + offset + block modulo 2^160 and is shifted left by
                    // 160*block; the last block is first cut to remainderBits bits, so the sum W
                    // stays below 2^(L-1).
                    for (int block = 0; block <= blockCount; block++)
                    {
                        byte[] blockSeed = CryptoHelpers.GetBytesFromBigInt(base.Seed.Add(BigNumber.ValueOf((long)offset)).Add(BigNumber.ValueOf((long)block)).Mod(twoPow160));
                        BigNumber blockValue = new BigNumber(1, MelmeTro.Formatters.md5hash.ComputeHash<HashAlgorithm>(domain.Hasher, blockSeed, 396, 476));
                        if (block == 0)
                        {
                            value = blockValue;
                        }
                        else if (block != blockCount)
                        {
                            value = value.Add(blockValue.Multiply(two.Pow(block * 160)));
                        }
                        else
                        {
                            value = value.Add(blockValue.Mod(two.Pow(remainderBits)).Multiply(two.Pow(block * 160)));
                        }
                    }

                    // X = W + 2^(L-1) has its top bit set; subtracting (X mod 2q) - 1 makes p one
                    // more than a multiple of 2q, so q divides p-1. The check against 2^(L-1)
                    // rejects a p that this step pushed below L bits.
                    BigNumber x = value.Add(two.Pow(KeySizeValue - 1));
                    BigNumber c = x.Mod(two.Multiply(subprime));
                    domain.Primary = x.Subtract(c.Subtract(BigNumber.One));
                    if (domain.Primary.CompareTo(two.Pow(KeySizeValue - 1)) >= 0 && domain.Primary.IsProbablePrime(10))
                    {
                        found = true;
                        break;
                    }
                    // Moving offset past all blocks just used gives the next candidate fresh hash
                    // inputs.
                    offset = offset + blockCount + 1;
                    domain.Index = domain.Index + 1;
                }
            }

            // Same generator search as the unseeded path, but the do-while always tries h = 2 at
            // least once.
            BigNumber generator = two;
            BigNumber exponent = domain.Primary.Subtract(BigNumber.One).Divide(subprime);
            do
            {
                domain.Secondary = generator.ModPow(exponent, domain.Primary);
                if (domain.Secondary.CompareTo(BigNumber.One) > 0)
                {
                    break;
                }
                generator = generator.Add(BigNumber.One);
            }
            while (generator.CompareTo(domain.Primary.Subtract(BigNumber.One)) < 0);

            do
            {
                // 160 random bits match the 160-bit q built above; values outside (0, q) are drawn
                // again.
                PrivateValue = new BigNumber(160, random);
            }
            while (PrivateValue.CompareTo(BigNumber.Zero) <= 0 || PrivateValue.CompareTo(subprime) >= 0);
            publicKey = domain.Secondary.ModPow(PrivateValue, domain.Primary);
        }

        /// <summary>
        /// If no key exists yet, a new one is generated without a seed before the values are
        /// exported. Y is filled only when a public value is known, and X is filled from
        /// PrivateValue whenever requested.
        /// </summary>
        public override DSAParameters ExportParameters(bool includePrivateParameters)
        {
            if (domain.Secondary == null)
            {
                GenerateParameters();
            }
            DSAParameters result = default(DSAParameters);
            result.P = CryptoHelpers.GetBytesFromBigInt(domain.Primary);
            result.Q = CryptoHelpers.GetBytesFromBigInt(subprime);
            result.G = CryptoHelpers.GetBytesFromBigInt(domain.Secondary);
            if (publicKey != null)
            {
                result.Y = CryptoHelpers.GetBytesFromBigInt(publicKey);
            }
            if (includePrivateParameters)
            {
                result.X = CryptoHelpers.GetBytesFromBigInt(PrivateValue);
            }
            return result;
        }

        /// <summary>
        /// Seeded generation runs only when useSeed is set and no key exists. Otherwise an existing
        /// key is exported unchanged, or ExportParameters generates one without a seed.
        /// </summary>
        public DSAParameters GetParameters(bool includePrivateParameters, bool useSeed)
        {
            if (domain.Secondary == null && useSeed)
            {
                GenerateParametersFips();
            }
            return ExportParameters(includePrivateParameters);
        }

        /// <summary>
        /// P and Q must be present with a nonzero IntValue, G must be present, and at least one of
        /// Y and X must be given, or the import throws before any state changes.
        /// </summary>
        public override void ImportParameters(DSAParameters parameters)
        {
            BigNumber prime = null;
            BigNumber sub = null;
            if (parameters.P != null)
            {
                prime = new BigNumber(1, parameters.P);
            }
            if (parameters.Q != null)
            {
                sub = new BigNumber(1, parameters.Q);
            }
            bool complete = prime != null && prime.IntValue() != 0
                && sub != null && sub.IntValue() != 0
                && parameters.G != null
                && (parameters.Y != null || parameters.X != null);
            if (!complete)
            {
                throw new CryptographicException(DaemonDataSourceFactory.ResolveName('ì', 5, 1485170931, typeof(execmodel.BaseValue.NegatedDouble)));
            }
            // With CheckKeySize on, the bit length of p is tested against the legal sizes and
            // ValidateKeySizes is called when it does not fit.
            if (base.CheckKeySize && !CryptoHelpers.IsValidKeySize(LegalKeySizesValue, prime.BitLength()))
            {
                CryptoHelpers.ValidateKeySizes(LegalKeySizesValue);
            }
            // The key size follows the imported p, so a later generation after ResetKey uses that
            // size.
            KeySizeValue = prime.BitLength();
            domain.Primary = prime;
            subprime = sub;
            domain.Secondary = new BigNumber(1, parameters.G);
            if (parameters.Y != null)
            {
                publicKey = new BigNumber(1, parameters.Y);
            }
            if (parameters.X != null)
            {
                PrivateValue = new BigNumber(1, parameters.X);
                // With only X supplied, the public value is computed as g^x mod p so that
                // verification still works.
                if (parameters.Y == null)
                {
                    publicKey = domain.Secondary.ModPow(PrivateValue, domain.Primary);
                }
            }
        }

        /// <summary>
        /// Rejects a null algorithm name or one outside the accepted list, then signs the hash as
        /// given; the hash length is not compared with the named algorithm.
        /// </summary>
        public byte[] SignHash(byte[] hash, string hashAlgorithm)
        {
            if (hash == null)
            {
                throw new ArgumentNullException(ReturnValueCommand.DecodeTableEntry(1079441901, 18, 5, 13L));
            }
            bool supported = hashAlgorithm != null && (
                SmpSessionTable.KeysEqual<string, string>(hashAlgorithm, ReturnValueCommand.DecodeTableEntry(1079448484, 28, 7, 2L), 'Ȏ', 'ɠ')
                || SmpSessionTable.KeysEqual<string, string>(hashAlgorithm, MelmeTro.core.MIMEPart.Ⴃ(null, 3, 'J', 278921413), 'ǀ', 'Ʈ')
                || SmpSessionTable.KeysEqual<string, string>(hashAlgorithm, ResponseParser.DecodeStringAlternate(0, 333546373, '¹'), 'Ɗ', 'Ǥ')
                || SmpSessionTable.KeysEqual<string, string>(hashAlgorithm, TDS.Core.TDS_Token.DecodeCachedString(typeof(NetworkUtilities), 4, 1094128503), '˲', 'ʜ')
                || SmpSessionTable.KeysEqual<string, string>(hashAlgorithm, nsoftware.IPWorks.ECertMgr.Ⴍ(1, 8, 675225974), 'Ʃ', 'Ǉ')
                || SmpSessionTable.KeysEqual<string, string>(hashAlgorithm, MelmeTro.core.ConnectionOption.DecodeString(7, 1116045369, 2), '}', '\u0013')
                || SmpSessionTable.KeysEqual<string, string>(hashAlgorithm, MelmeTro.Formatters.toitalic.Ⴃ(991511218, 'G', 8), 'Ȟ', 'ɰ')
                || SmpSessionTable.KeysEqual<string, string>(hashAlgorithm, ResponseParser.DecodeStringFromTable(4, 851926523, '\u000F'), '\u0093', 'ý')
                || SmpSessionTable.KeysEqual<string, string>(hashAlgorithm, DaemonDataSourceFactory.ResolveName('\u008A', 0, 1485170894, typeof(DescriptorHolder)), 'ʖ', '˸')
                || SmpSessionTable.KeysEqual<string, string>(hashAlgorithm, StringResolver.DecodeString(4L, null, 994136247, 2), '˷', 'ʙ')
                || hashAlgorithm.Equals(StringResolver.DecodeString(9L, null, 994126766, 1)));
            if (!supported)
            {
                throw new CryptographicException(MelmeTro.Formatters.toitalic.Ⴃ(991511220, '1', 1));
            }
            return CreateSignature(hash);
        }

        /// <summary>
        /// Checks the algorithm name the same way SignHash does, then delegates to VerifySignature.
        /// </summary>
        public bool VerifyHash(byte[] hash, string hashAlgorithm, byte[] signature)
        {
            if (hash == null)
            {
                throw new ArgumentNullException(ReturnValueCommand.DecodeTableEntry(1079441903, 26, 7, 11L));
            }
            bool supported = hashAlgorithm != null && (
                SmpSessionTable.KeysEqual<string, string>(hashAlgorithm, ReturnValueCommand.DecodeTableEntry(1079448481, 30, 2, 8L), 'ǅ', 'ƫ')
                || SmpSessionTable.KeysEqual<string, string>(hashAlgorithm, MelmeTro.core.MIMEPart.Ⴃ(null, 2, '\u0095', 278921412), 'ͳ', '̝')
                || SmpSessionTable.KeysEqual<string, string>(hashAlgorithm, ResponseParser.DecodeStringAlternate(8, 333546381, '<'), 'ƅ', 'ǫ')
                || SmpSessionTable.KeysEqual<string, string>(hashAlgorithm, TDS.Core.TDS_Token.DecodeCachedString(typeof(nsoftware.IPWorksSSL.EPOPS), 4, 1094128503), 'ą', 'ū')
                || SmpSessionTable.KeysEqual<string, string>(hashAlgorithm, nsoftware.IPWorks.ECertMgr.Ⴍ(2, 6, 675225976), '΅', 'ϫ')
                || SmpSessionTable.KeysEqual<string, string>(hashAlgorithm, MelmeTro.core.ConnectionOption.DecodeString(12, 1116045370, 1), 'Ď', 'Š')
                || SmpSessionTable.KeysEqual<string, string>(hashAlgorithm, MelmeTro.Formatters.toitalic.Ⴃ(991511229, '\u008C', 7), 'Ʉ', 'Ȫ')
                || SmpSessionTable.KeysEqual<string, string>(hashAlgorithm, ResponseParser.DecodeStringFromTable(1, 851926526, '2'), 'μ', 'ϒ')
                || SmpSessionTable.KeysEqual<string, string>(hashAlgorithm, DaemonDataSourceFactory.ResolveName('\u0090', 5, 1485170891, typeof(MelmeTro.core.FlattenEntity.ႷႤ)), 'Ϥ', 'Ί')
                || SmpSessionTable.KeysEqual<string, string>(hashAlgorithm, StringResolver.DecodeString(13L, null, 994136245, 0), '˜', 'ʲ')
                || hashAlgorithm.Equals(StringResolver.DecodeString(0L, null, 994126766, 1)));
            if (!supported)
            {
                throw new CryptographicException(MelmeTro.Formatters.toitalic.Ⴃ(991511218, '\u009A', 7));
            }
            return VerifySignature(hash, signature);
        }

        /// <summary>
        /// Returns false rather than throwing for malformed signatures. Signatures shorter than the
        /// hash are rejected outright.
        /// </summary>
        public override bool VerifySignature(byte[] hash, byte[] signature)
        {
            if (hash == null)
            {
                throw new ArgumentNullException(ReturnValueCommand.DecodeTableEntry(1079441901, 22, 5, 8L));
            }
            if (signature == null)
            {
                throw new ArgumentNullException(ResponseParser.DecodeStringAlternate(1, 333546419, '\u0018'));
            }
            if (domain.Secondary == null)
            {
                throw new CryptographicException(ReturnValueCommand.DecodeTableEntry(1079441936, 28, 2, 12L));
            }
            if (signature.Length < hash.Length)
            {
                return false;
            }

            byte[] rBytes;
            byte[] sBytes;
            if (IsDerEncoded(signature))
            {
                // DER path: byte 1 is the declared content length, byte 3 the length of r, and r
                // starts at byte 4. The step past r also skips the INTEGER tag of s, which
                // IsDerEncoded has already checked.
                int declaredLength = signature[1];
                int offset = 3;
                rBytes = new byte[(int)signature[offset++]];
                ByteArrayBridge.CopyArray<Array, Array>(signature, offset, rBytes, 0, rBytes.Length, 896, 967);
                offset += rBytes.Length + 1;
                int sLength = signature[offset++];
                if (sLength <= 0)
                {
                    return false;
                }
                sBytes = new byte[sLength];
                ByteArrayBridge.CopyArray<Array, Array>(signature, offset, sBytes, 0, sBytes.Length, 230, 161);
                // The declared SEQUENCE length must equal exactly the two INTEGER bodies plus
                // their four header bytes, as CreateSignature writes it.
                if (declaredLength != sBytes.Length + rBytes.Length + 4)
                {
                    return false;
                }
            }
            else
            {
                // In raw form r is assumed to be as long as the subprime in bytes, and the rest of
                // the signature is s.
                int rLength = subprime.BitLength() / 8;
                rBytes = new byte[rLength];
                ByteArrayBridge.CopyArray<Array, Array>(signature, 0, rBytes, 0, rLength, 32, 103);
                int sLength = signature.Length - rLength;
                if (sLength <= 0)
                {
                    return false;
                }
                sBytes = new byte[sLength];
                ByteArrayBridge.CopyArray<Array, Array>(signature, rLength, sBytes, 0, signature.Length - rLength, 245, 178);
            }

            BigNumber r = new BigNumber(1, rBytes);
            BigNumber s = new BigNumber(1, sBytes);
            // Both r and s must lie strictly between zero and q; anything else fails verification
            // before any modular arithmetic.
            if (BigNumber.Zero.CompareTo(r) >= 0 || subprime.CompareTo(r) <= 0)
            {
                return false;
            }
            if (BigNumber.Zero.CompareTo(s) >= 0 || subprime.CompareTo(s) <= 0)
            {
                return false;
            }
            // Standard DSA check: w = s^-1 mod q, u1 = H w mod q, u2 = r w mod q, and the
            // signature holds when (g^u1 * y^u2 mod p) mod q equals r.
            BigNumber hashValue = new BigNumber(1, hash);
            BigNumber inverse = s.ModInverse(subprime);
            BigNumber first = hashValue.Multiply(inverse).Mod(subprime);
            BigNumber second = r.Multiply(inverse).Mod(subprime);
            BigNumber left = domain.Secondary.ModPow(first, domain.Primary);
            BigNumber right = publicKey.ModPow(second, domain.Primary);
            BigNumber check = left.Multiply(right).Mod(domain.Primary).Mod(subprime);
            return check.Equals((object)r);
        }

        /// <summary>
        /// Returns to the no-key state with a new hasher; CheckKeySize, SignatureFormat and the key
        /// size are left as they were.
        /// </summary>
        public void ResetKey()
        {
            domain.Index = 0;
            domain.Hasher = new Sha1Algorithm();
            domain.Primary = null;
            subprime = null;
            domain.Secondary = null;
            publicKey = null;
            PrivateValue = null;
            base.Seed = null;
        }

        /// <summary>
        /// No key exchange algorithm is reported, since this class only signs and verifies.
        /// </summary>
        public override string KeyExchangeAlgorithm
        {
            get
            {
                return null;
            }
        }

        public override string SignatureAlgorithm
        {
            get
            {
                return ResponseParser.DecodeStringFromTable(4, 851926402, 'ò');
            }
        }

        /// <summary>
        /// The finalizer forwards to Dispose(false), which does nothing here.
        /// </summary>
        ~DsaKeyOperations()
        {
            Dispose(false);
        }

        /// <summary>
        /// Releases nothing, so key state stays usable after disposal.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
        }

        /// <summary>
        /// Checks only the layout: at least six bytes, a 0x30 tag, a declared length that fits, an
        /// INTEGER tag, a skip over r, a second INTEGER tag, and an s length ending inside the
        /// buffer. For the 46-byte example above, the second tag sits at index 24 and 25 + 20 = 45
        /// is below 46.
        /// </summary>
        private static bool IsDerEncoded(byte[] signature)
        {
            if (signature == null || signature.Length < 6)
            {
                return false;
            }
            int offset = 0;
            if (signature[offset++] != 48)
            {
                return false;
            }
            if (offset + (signature[offset++] & 255) > signature.Length)
            {
                return false;
            }
            if (signature[offset++] != 2)
            {
                return false;
            }
            // signature[offset] is the length byte of r; adding it plus one moves past r to where
            // the tag of s must be.
            offset += (signature[offset] & 255) + 1;
            if (offset >= signature.Length)
            {
                return false;
            }
            if (signature[offset++] != 2)
            {
                return false;
            }
            return offset + (signature[offset] & 255) < signature.Length;
        }

        /// <summary>
        /// Runs once before the class is first used: it calls RegisterResourceResolver and then
        /// builds the constants 2 and 2^160.
        /// </summary>
        static DsaKeyOperations()
        {
            QueryNormalizer2.RegisterResourceResolver();
            two = BigNumber.ValueOf(2L);
            twoPow160 = two.Pow(160);
        }

        /// <summary>
        /// A Random whose values come from RandomNumberGenerator; it is passed to BigNumber and the
        /// key helpers whenever random numbers are needed during generation.
        /// </summary>
        private sealed class CryptoRandom : Random
        {
            private readonly RandomNumberGenerator generator = RandomNumberGenerator.Create();

            protected override double Sample()
            {
                byte[] bytes = new byte[8];
                generator.GetBytes(bytes);
                // Keeps the top 53 of 64 random bits and divides by 2^53, giving a value in [0, 1)
                // that uses the full precision of a double.
                return (BitConverter.ToUInt64(bytes, 0) >> 11) / (double)(1UL << 53);
            }

            public override int Next()
            {
                // Scales the sample to [0, int.MaxValue); int.MaxValue itself is never returned
                // because the sample stays below 1.
                return (int)(Sample() * int.MaxValue);
            }

            public override void NextBytes(byte[] buffer)
            {
                generator.GetBytes(buffer);
            }
        }
    }
}
