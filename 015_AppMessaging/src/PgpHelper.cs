/*
 * Static helpers for OpenPGP work: they map numeric algorithm, packet, subpacket and signature
 * codes to names and back, build hash, cipher and public-key objects through CryptographyHelper,
 * fit hashes and signatures to DSA parameters, and handle paths, file reading, line endings and
 * byte formatting. All state is static and shared by the whole process: the banner, the lazily
 * seeded salt, IV and key-byte buffers, and the FIPS flag. Once the FIPS flag is set,
 * CreateHashAlgorithm, CreateSymmetricCipher and CreatePublicKeyAlgorithm refuse some codes. A
 * listed code turned into a name by a Get*Name method parses back to the same code through the
 * matching Parse* method. Failures are reported as CodedException with a numeric code.
 */
using System;
using System.IO;

namespace App.Messaging
{
    /// <summary>
    /// This is an internal class and should not be used directly.
    /// </summary>
    internal sealed class PgpHelper
    {
        /// <summary>
        /// Separator that AppendTrailingSeparator adds when a directory path has no trailing slash
        /// or backslash; it is read from FileHandle once, when the class is initialized.
        /// </summary>
        private static char separatorChar = FileHandle.SeparatorChar;
        private static PatternMatcher userIdPattern = new PatternMatcher("^([^\\(\\)<>]{1,})(\\s+\\([^\\(\\)]+\\))?(\\s+<[^<>@]+@[^<>@]+>)?$");
        /// <summary>
        /// Text returned by GetBanner; the static constructor sets it and AppendText replaces it.
        /// </summary>
        private static ByteBuffer2 banner = new ByteBuffer2();
        /// <summary>
        /// Shared salt buffer. GetSalt seeds it from PgpConstants only while it is empty, and
        /// because it is static every caller in the process sees the same bytes.
        /// </summary>
        private static ByteBuffer2 salt = new ByteBuffer2();
        /// <summary>
        /// Shared IV buffer, seeded the same way by GetIv.
        /// </summary>
        private static ByteBuffer2 iv = new ByteBuffer2();
        /// <summary>
        /// Shared key-byte buffer, seeded the same way by GetKeyBytes.
        /// </summary>
        private static ByteBuffer2 keyBytes = new ByteBuffer2();

        /// <summary>
        /// Process-wide FIPS flag, false until SetFipsMode changes it; CreateHashAlgorithm,
        /// CreateSymmetricCipher and CreatePublicKeyAlgorithm read it.
        /// </summary>
        private static bool fipsMode = false;

        /// <summary>
        /// Public and mutable; TrimBuffer keeps at most twice this many bytes, which is 8 with the
        /// default of 4.
        /// </summary>
        public static int SizeFactor = 4;

        public static int[] CrcTable =
{
            0, 8801531, 9098509, 825846, 9692897, 1419802, 1651692, 10452759,
            10584377, 2608578, 2839604, 11344079, 3303384, 11807523, 12104405, 4128302,
            12930697, 4391538, 5217156, 13227903, 5679208, 13690003, 14450021, 5910942,
            6606768, 14844747, 15604413, 6837830, 16197969, 7431594, 8256604, 16494759,
            840169, 9084178, 8783076, 18463, 10434312, 1670131, 1434117, 9678590,
            11358416, 2825259, 2590173, 10602790, 4109873, 12122826, 11821884, 3289031,
            13213536, 5231515, 4409965, 12912278, 5929345, 14431610, 13675660, 5693559,
            6823513, 15618722, 14863188, 6588335, 16513208, 8238147, 7417269, 16212302,
            1680338, 10481449, 9664223, 1391140, 9061683, 788936, 36926, 8838341,
            12067563, 4091408, 3340262, 11844381, 2868234, 11372785, 10555655, 2579964,
            14478683, 5939616, 5650518, 13661357, 5180346, 13190977, 12967607, 4428364,
            8219746, 16457881, 16234863, 7468436, 15633027, 6866552, 6578062, 14816117,
            1405499, 9649856, 10463030, 1698765, 8819930, 55329, 803287, 9047340,
            11858690, 3325945, 4072975, 12086004, 2561507, 10574104, 11387118, 2853909,
            13647026, 5664841, 5958079, 14460228, 4446803, 12949160, 13176670, 5194661,
            7454091, 16249200, 16476294, 8201341, 14834538, 6559633, 6852199, 15647388,
            3360676, 11864927, 12161705, 4185682, 10527045, 2551230, 2782280, 11286707,
            9619101, 1346150, 1577872, 10379115, 73852, 8875143, 9172337, 899466,
            16124205, 7357910, 8182816, 16421083, 6680524, 14918455, 15678145, 6911546,
            5736468, 13747439, 14507289, 5968354, 12873461, 4334094, 5159928, 13170435,
            4167245, 12180150, 11879232, 3346363, 11301036, 2767959, 2532769, 10545498,
            10360692, 1596303, 1360505, 9604738, 913813, 9157998, 8856728, 92259,
            16439492, 8164415, 7343561, 16138546, 6897189, 15692510, 14936872, 6662099,
            5986813, 14488838, 13733104, 5750795, 13156124, 5174247, 4352529, 12855018,
            2810998, 11315341, 10498427, 2522496, 12124823, 4148844, 3397530, 11901793,
            9135439, 862644, 110658, 8912057, 1606574, 10407765, 9590435, 1317464,
            15706879, 6940164, 6651890, 14889737, 8145950, 16384229, 16161043, 7394792,
            5123014, 13133629, 12910283, 4370992, 14535975, 5997020, 5707818, 13718737,
            2504095, 10516836, 11329682, 2796649, 11916158, 3383173, 4130419, 12143240,
            8893606, 129117, 876971, 9121104, 1331783, 9576124, 10389322, 1625009,
            14908182, 6633453, 6925851, 15721184, 7380471, 16175372, 16402682, 8127489,
            4389423, 12891860, 13119266, 5137369, 13704398, 5722165, 6015427, 14517560
        };
        /// <summary>
        /// Runs once before any static member is used, so GetBanner has text even if AppendText is
        /// never called.
        /// </summary>
        static PgpHelper()
        {
            banner.SetText("IPWorks! OpenPGP 2016");
        }


        /// <summary>
        /// Gets the name of the product.
        /// </summary>
        /// <returns></returns>
        public static string GetBanner()
        {
            return banner.GetText();
        }

        /// <summary>
        /// Sets the name of the product.
        /// </summary>
        /// <param name="text"></param>
        static public void AppendText(string text)
        {
            // SetText replaces the banner instead of adding to it, so GetBanner returns exactly
            // this text afterwards.
            banner.SetText(text);
        }


        static public byte[] GetSalt()
        {
            // An empty buffer means no salt has been stored yet, so the first 8 bytes of
            // PgpConstants.PreferredHashes become the default; once the buffer holds bytes this
            // branch is skipped.
            if (salt.CountBytes() <= 0)
            {
                salt.SetFromStart(PgpConstants.PreferredHashes, 8);
            }
            return salt.GetBuffer();
        }

        static public int GetSaltLength()
        {
            // Called only for its side effect of seeding the default, so the length reported is
            // never that of an unseeded buffer.
            PgpHelper.GetSalt();
            return salt.CountBytes();
        }

        static public void AddSalt(byte[] data, int count)
        {
            // Storing a positive count here fills the shared buffer, so later GetSalt calls no
            // longer apply the default.
            salt.SetFromStart(data, count);
        }

        static public byte[] GetIv()
        {
            // Same lazy default as GetSalt, but with 7 bytes of PgpConstants.PreferredCiphers.
            if (iv.CountBytes() <= 0)
            {
                iv.SetFromStart(PgpConstants.PreferredCiphers, 7);
            }
            return iv.GetBuffer();
        }

        static public int GetIvLength()
        {
            // Forces the default IV in before counting.
            PgpHelper.GetIv();
            return iv.CountBytes();
        }

        static public void AddIv(byte[] data, int count)
        {
            iv.SetFromStart(data, count);
        }

        static public byte[] GetKeyBytes()
        {
            // Same lazy default, with 4 bytes of PgpConstants.PreferredCompressions.
            if (keyBytes.CountBytes() <= 0)
            {
                keyBytes.SetFromStart(PgpConstants.PreferredCompressions, 4);
            }
            return keyBytes.GetBuffer();
        }

        static public int GetKeyLength()
        {
            // Forces the default key bytes in before counting.
            PgpHelper.GetKeyBytes();
            return keyBytes.CountBytes();
        }

        static public void AddKeyBytes(byte[] data, int count)
        {
            keyBytes.SetFromStart(data, count);
        }

        /// <summary>
        /// Gets the enable FIPS compliance flag.
        /// </summary>
        static public bool IsFipsMode()
        {
            return fipsMode;
        }

        /// <summary>
        /// Sets the enable FIPS compliance flag.
        /// </summary>
        static public void SetFipsMode(bool enabled)
        {
            // The flag is static, so enabling it affects every later call in the process,
            // including calls from other threads.
            fipsMode = enabled;
        }

        static public string TruncateString(string value)
        {
            // The string passes through a ByteBuffer2, so the limit is applied to the buffer's
            // bytes rather than to characters.
            ByteBuffer2 buffer = new ByteBuffer2();
            buffer.SetText(value);
            PgpHelper.TrimBuffer(buffer);
            return buffer.GetText();
        }

        /// <summary>
        /// Chops the given buffer to acceptable size.
        /// </summary>
        static public void TrimBuffer(ByteBuffer2 buffer)
        {
            // The limit is SizeFactor * 2, which is 8 with SizeFactor 4.
            int limit = SizeFactor * 2;

            if (buffer.CountBytes() > limit)
            {
                // Bytes are removed from the head, so the last ones survive: a 12-byte buffer
                // loses its first 4 and keeps its final 8. Buffers at or under the limit are left
                // untouched.
                buffer.RemoveHead(buffer.CountBytes() - limit);
            }
        }

        static public int DaysToSeconds(int days)
        {
            // The product fits in an int only up to 24855 days (2,147,472,000 seconds).
            return days * 86400;
        }

        static public int SecondsToDays(int seconds)
        {
            int extra;
            // Any remainder counts as one extra day, so partial days round up: 90000 seconds gives
            // 1 + 1 = 2, 86400 gives exactly 1, and 0 gives 0.
            if (seconds % 86400 == 0)
            {
                extra = 0;
            } else
            {
                extra = 1;
            }
            return (seconds / 86400) + extra;
        }

        /// <summary>
        /// Helper function to update a hash object with some data.
        /// </summary>
        /// <param name="hash">the hash object.</param>
        /// <param name="data">the data buffer.</param>
        /// <param name="count">the amount of data in the buffer.</param>
        static public void HashBytes(HashAlgorithmBase hash, byte[] data, int count)
        {
            // Count is passed as the end index, so the range is data[0..count).
            PgpHelper.HashRange(hash, data, 0, count);
        }

        /// <summary>
        /// Helper function to update a hash object with some data.
        /// </summary>
        /// <param name="hash">the hash object.</param>
        /// <param name="data">the data buffer.</param>
        /// <param name="start">the beginning of the data in the buffer.</param>
        /// <param name="end">the end of the data in the buffer.</param>
        static public void HashRange(HashAlgorithmBase hash, byte[] data, int start, int end)
        {
            // A null hash, null data, or an empty or reversed range leaves the hash untouched.
            if (hash == null || data == null || end <= start)
            {
                return;
            }
            // Transform needs an output array of the range's size. The array is discarded
            // afterwards; callers depend only on the call's effect on the hash object.
            byte[] output = new byte[end - start];

            hash.Transform(data, start, end - start, output, 0);
        }


        /// <summary>
        /// Helper function to finish a hash object with the remaining data.
        /// </summary>
        static public void FinishHash(HashAlgorithmBase hash, byte[] data, int count)
        {
            // A null hash is a no-op, as in HashRange.
            if (hash == null)
            {
                return;
            }
            // Null data is replaced by an empty array with count 0, so the final Process call
            // still runs, with no extra bytes.
            if (data == null)
            {
                data = AuthenticatorSettings.EmptyBytes;
                count = 0;
            }
            hash.Process(data, 0, count);
        }

        /// <summary>
        /// Gets the hash of a hash object.
        /// </summary>
        /// <param name="hash">the hash object.</param>
        /// <param name="output">the container for the hash.</param>
        static public void AppendDigest(HashAlgorithmBase hash, ByteBuffer2 output)
        {
            // The digest bytes go on the end of output; DeriveKey calls this after FinishHash.
            output.Append(CryptographyHelper.GetHashDigestBytes(hash));
        }

        static public HashAlgorithmBase CreateHashAlgorithm(int algorithm)
        {
            // In FIPS mode only codes 2, 8, 9, 10 and 11 pass (SHA1, SHA256, SHA384, SHA512 and
            // SHA224 in GetHashName). Any other code, such as 1 (MD5), throws code 126 with the
            // algorithm's name.
            if (fipsMode &&
                algorithm != 2 &&
                algorithm != 8 &&
                algorithm != 9 &&
                algorithm != 10 &&
                algorithm != 11)
            {
                ByteBuffer2 message = new ByteBuffer2();
                message.SetText(PgpHelper.GetHashName(algorithm));
                message.AppendString(" is not a FIPS compliant algorithm.");
                throw new CodedException(126, message.GetText());
            }
            try
            {
                // The code is turned into a name and CryptographyHelper builds the object from
                // that name. For an unlisted code the name passed is GetHashName's fallback text.
                return CryptographyHelper.CreateHashAlgorithm(PgpHelper.GetHashName(algorithm));
            }
            catch (CryptoException ex)
            {
                // A CryptoException from the factory is wrapped in CodedException, so callers
                // handle one exception type.
                throw new CodedException(ex);
            }
        }

        static public HashAlgorithmBase UnwrapHash(HashAlgorithmBase hash)
        {
            try
            {
                // Each supported hash type returns the object produced by its own method; the
                // Sha1Digest, Sha256Digest and LongDigest branches use Clone.
                if (hash is Md5Hash)
                {
                    return (HashAlgorithmBase)((Md5Hash)hash).w();
                }
                else if (hash is Sha1Digest)
                {
                    return (HashAlgorithmBase)((Sha1Digest)hash).Clone();
                }
                else if (hash is Sha256Digest)
                {
                    return (HashAlgorithmBase)((Sha256Digest)hash).Clone();
                }
                else if (hash is LongDigest)
                {
                    return (HashAlgorithmBase)((LongDigest)hash).Clone();
                }
                else if (hash is RipeMd160Hash)
                {
                    return (HashAlgorithmBase)((RipeMd160Hash)hash).c();
                }
                else {
                    // Unsupported types throw here, but the catch below also receives this
                    // CodedException and wraps it a second time.
                    throw new CodedException(126, "Cannot create hash algorithm.");
                }
            }
            catch (Exception ex)
            {
                 // Every exception, whatever its type, leaves this method wrapped in a new
                 // CodedException.
                 throw new CodedException(ex);
            }
        }

        static public bool VerifySignature(object key, byte[] first, int firstLength, byte[] second, int secondLength, byte[] hash, int hashLength, string hashName)
        {
            // By default the signature is first followed by second; keys other than
            // DhPublicParameters are verified against this.
            ByteBuffer2 signature = new ByteBuffer2();
            signature.SetFromStart(first, firstLength);
            signature.SetFromStart(second, secondLength);

            // ElGamal keys cannot verify here and fail with code 134.
            if (key is ElGamalParameters)
            {
                throw new CodedException(134, "Could not create asymmetric algorithm: \"ElGamal\" signature not supported.");
            }
            else if (key is DhPublicParameters)
            {
                DhPublicParameters parameters = (DhPublicParameters)key;
                // The byte length of Q sets the hash width. A shorter hash fails with code 120,
                // and a longer one is cut to its leftmost Q.Length bytes. With a 20-byte Q, the
                // message asks for a 160 bit hash, and a 32-byte hash is cut to 20 bytes.
                if (parameters.Q.Length > hashLength)
                {
                    throw new CodedException(120, "Incorrect hash size for DSA.  Requires a " + (parameters.Q.Length * 8) + " bit or larger hash.");
                }
                else if (parameters.Q.Length < hashLength)
                {
                    hashLength = parameters.Q.Length;
                    hash = StringUtil2.CopyRange(hash, 0, hashLength);
                }

                // The concatenation is rebuilt so that each value fills hashLength bytes,
                // right-aligned behind leading zero bytes. With hashLength 20, a 19-byte first
                // gets one zero in front and a 20-byte second gets none, giving 40 bytes in all.
                signature.Reset();
                while (firstLength + signature.CountBytes() < hashLength)
                {
                    signature.AppendChar('\0');
                }
                signature.SetFromStart(first, firstLength);
                while (secondLength + signature.CountBytes() < hashLength * 2)
                {
                    signature.AppendChar('\0');
                }
                signature.SetFromStart(second, secondLength);
            }
            // The key, the signature bytes, the possibly shortened hash and the hash name go to
            // CryptographyHelper, and its answer is returned unchanged.
            return CryptographyHelper.VerifyDataDefault(key, signature.GetBuffer(), hash, hashName);
        }

        static public void CreateSignature(object key, byte[] hash, int hashLength, string hashName, ByteBuffer2 output)
        {
            if (key is ElGamalParameters)
            {
                throw new CodedException(134, "Could not create asymmetric algorithm: \"ElGamal\" signature not supported.");
            }
            else if (key is DhPublicParameters)
            {
                DhPublicParameters parameters = (DhPublicParameters)key;
                // Same rule as in VerifySignature: a hash narrower than Q fails with code 120, and
                // a wider one keeps only its first Q.Length bytes.
                if (parameters.Q.Length > hashLength)
                {
                    ByteBuffer2 message = new ByteBuffer2();
                    message.SetText("Incorrect hash size for DSA.  Requires a ");
                    message.AppendNumber(parameters.Q.Length * 8);
                    message.AppendString(" bit or larger hash.");
                    throw new CodedException(120, message.GetText());
                }
                else if (parameters.Q.Length < hashLength)
                {
                    hash = StringUtil2.CopyRange(hash, 0, parameters.Q.Length);
                    hashLength = parameters.Q.Length;
                }
            }
            // The signature bytes are appended after whatever output already holds.
            output.Append(CryptographyHelper.SignDataWithName(key, hash, hashName));
        }

        static public byte SelectHashAlgorithm(string publicKeyAlgorithm, int minBits, byte preferred)
        {
            // 1 is the fallback when the name cannot be parsed, so an unknown name is handled like
            // RSA and yields preferred.
            byte algorithm = 1;

            try
            {
                // ParsePublicKeyAlgorithm returns 1 for a null or empty name and throws
                // CodedException for an unknown one; that exception is swallowed here.
                algorithm = PgpHelper.ParsePublicKeyAlgorithm(publicKeyAlgorithm);
            }
            catch (CodedException)
            {
            }
 
            // Only code 17 (DSA) applies a minimum digest width. minBits is compared with
            // GetHashDigestSize, which counts bits.
            if (algorithm == 17)
            {
                // Tries preferred, then 2, 11, 8, 9 and 10 in that order, taking the first whose
                // digest has at least minBits bits. With preferred 1 (128 bits) and minBits 224,
                // code 2 gives 160 and fails, then 11 gives 224 and is chosen. If none is wide
                // enough, preferred is returned. A preferred code unknown to GetHashDigestSize
                // throws code 126.
                if (PgpHelper.GetHashDigestSize(preferred) >= minBits)
                {
                    return preferred;
                }
                else if (PgpHelper.GetHashDigestSize(2) >= minBits)
                {
                    return 2;
                }
                else if (PgpHelper.GetHashDigestSize(11) >= minBits)
                {
                    return 11;
                }
                else if (PgpHelper.GetHashDigestSize(8) >= minBits)
                {
                    return 8;
                }
                else if (PgpHelper.GetHashDigestSize(9) >= minBits)
                {
                    return 9;
                }
                else if (PgpHelper.GetHashDigestSize(10) >= minBits)
                {
                    return 10;
                }
                else
                {
                    return preferred;
                }
            }
            else
            {
                return preferred;
            }
        }

        static public SymmetricAlgorithm CreateSymmetricCipher(int algorithm)
        {
            // In FIPS mode only codes 2, 7, 8 and 9 pass (TripleDES, AES128, AES192 and AES256).
            // Any other code throws code 125 with the algorithm's name.
            if (fipsMode &&
                algorithm != 7 &&
                algorithm != 8 &&
                algorithm != 9 &&
                algorithm != 2)
            {
                ByteBuffer2 message = new ByteBuffer2();
                message.SetText(PgpHelper.GetSymmetricName(algorithm));
                message.AppendString(" is not a FIPS compliant algorithm.");
                throw new CodedException(125, message.GetText());
            }
            try
            {
                // The cipher is built by the name GetSymmetricName gives, so an unlisted code
                // passes its fallback name to CryptographyHelper.
                SymmetricAlgorithm cipher = CryptographyHelper.CreateSymmetricAlgorithm(PgpHelper.GetSymmetricName(algorithm));
                // Key size is set from the key-size table, so an unlisted code gets 0.
                CryptographyHelper.SetKeySize(cipher, PgpHelper.GetKeySizeBits(algorithm));
                return cipher;
            }
            catch (CryptoException ex)
            {
                // A CryptoException is wrapped as in CreateHashAlgorithm.
                throw new CodedException(ex);
            }
        }

        static public void InitializeCipher(SymmetricAlgorithm cipher, CipherMode2 mode)
        {
            CryptographyHelper.SetInitialVector(cipher, mode);
        }

        static public void ConfigureCipher(SymmetricAlgorithm cipher, CacheLevel padding)
        {
            CryptographyHelper.SetPaddingMode(cipher, padding);
        }

        static public void SetCipherData(SymmetricAlgorithm cipher, byte[] data, int count)
        {
            CryptographyHelper.SetKeyBytes(cipher, data);
        }

        static public void SetCipherParams(SymmetricAlgorithm cipher, byte[] data, int count)
        {
            CryptographyHelper.SetIvBytes(cipher, data);
        }

        static public int GetCipherBlockSize(SymmetricAlgorithm cipher)
        {
            return CryptographyHelper.GetBlockSize(cipher);
        }

        static public object CreatePublicKeyAlgorithm(int algorithm, int keySize)
        {
            object result = null;
            // Codes 1, 2 and 3 all build an RSA object of keySize bits and return what
            // ExportParameters(true) produces.
            if (algorithm == 1 ||
                algorithm == 2 ||
                algorithm == 3)
            {
                IAsymmetricCipher rsa = (IAsymmetricCipher)CryptographyHelper.CreateAsymmetricAlgorithm("RSA");
                rsa.KeySize = keySize;
                result = rsa.ExportParameters(true);
            }
            else if (algorithm == 17)
            {
                // For code 17, keySize is written to the member y and the result of aa(true) is
                // returned.
                DsaGenerator dsa = (DsaGenerator)CryptographyHelper.CreateAsymmetricAlgorithm("DSA");
                dsa.y = keySize;
                result = dsa.aa(true);
            }
            else if (algorithm == 16)
            {
                // ElGamal is refused in FIPS mode with code 109, the same code used for an unknown
                // algorithm.
                if (fipsMode)
                {
                    throw new CodedException(109, "ElGamal is not a FIPS compliant algorithm.");
                }
                else
                {
                    ElGamalAlgorithmBase elGamal = (ElGamalAlgorithmBase)CryptographyHelper.CreateAsymmetricAlgorithm("ElGamal");
                    elGamal.y = keySize;
                    result = elGamal.ExportKey(true);
                }
            }
            else
            {
                // Any other code, for example 18, throws code 109 with the number in the message.
                ByteBuffer2 message = new ByteBuffer2();
                message.SetText("Unsupported public key algorithm: ");
                message.AppendNumber(algorithm);
                message.AppendString(".");
                throw new CodedException(109, message.GetText());
            }
            return result;
        }

        static public byte[] GetEncodedKey(BigNumber2 value)
        {
            return CryptographyHelper.ToUnsignedBytes(value);
        }

        static public void AppendRandomBytes(ByteBuffer2 output, int count)
        {
            // Adds count random bytes from CryptographyHelper; StringToKey uses this for its
            // 8-byte salt.
            output.Append(CryptographyHelper.GenerateRandomBytes(count));
        }

        static public long GetCurrentUnixTime()
        {
            return PgpHelper.ToUnixTime(CommandEncoder.r());
        }

        static public void ComputeChecksum(byte[] data, int count, ByteBuffer2 output)
        {
            // A 16-bit additive checksum: each byte is read as 0 to 255 and the running sum is
            // kept modulo 65536.
            int sum = 0;
            for (int index = 0; data != null && index < count; index++)
            {
                sum += data[index] & 0xFF;
                sum %= 65536;
            }
            // The high byte is written first. Bytes 0xFF and 0x02 sum to 257 and produce 0x01,
            // 0x01; null data or a count of 0 produces two zero bytes.
            output.AppendByte((byte)((sum & 0xFF00) >> 8));
            output.AppendByte((byte)(sum & 0xFF));
        }

        static public bool MatchesArmorHeader(string userId)
        {
            return userIdPattern.IsMatch(userId);
        }

        /// <summary>
        /// Used only by AppendFormattedDate, to turn a stored time value into a date for
        /// formatting.
        /// </summary>
        static private CommandEncoder FromUnixTime(long time)
        {
            return new CommandEncoder(new DateTime(FlagConverter.y(time)));
        }

        /// <summary>
        /// Used only by GetCurrentUnixTime.
        /// </summary>
        static private long ToUnixTime(CommandEncoder date)
        {
            return FlagConverter.ToUnixMillis(date.v().Ticks);
        }

        static public int GetLength(byte[] data)
        {
            // A null array counts as length 0.
            if (data != null)
            {
                return data.Length;
            }
            return 0;
        }

        // Packet
        static public bool IsOldFormatHeader(byte header)
        {
             // True when bit 7 (0x80) is clear.
             return ((header & 0x80) == 0);
        }

        static public int GetPacketTag(byte header)
        {
            // With bit 6 set, the tag is the low six bits, so 0xC2 gives 2. Otherwise it is bits 5
            // to 2, so 0x99 gives (0x99 & 0x3C) >> 2 = 6.
            if (PgpHelper.IsBitSet(header, 6))
            {
                return header & 0x3F;
            }
            else
            {
                return (header & 0x3C) >> 2;
            }
        }

        // Util

        static public bool IsRemotePath(string path, string baseDirectory, string fileName)
        {
            // Returns true for a null or empty path; otherwise it returns whatever IsUri reports,
            // which is FileHandle's directory check.
            if (PgpHelper.IsNullOrEmpty(path))
            {
                return true;
            }
            else
            {
                return PgpHelper.IsUri(path);
            }
        }

        static public void AppendPath(string path, string fileName, ByteBuffer2 output)
        {
            // There are three outcomes. No path gives fileName alone. A path FileHandle reports as
            // a directory gives fileName if that is absolute, or else path, separator and
            // fileName; with directory "keys" and "pub.asc", that is "keys", separatorChar and
            // "pub.asc". Any other path gives path unchanged.
            if (PgpHelper.IsNullOrEmpty(path))
            {
                output.SetText(fileName);
            }
            else if (PgpHelper.IsUri(path))
            {
                if (IsAbsolutePath(fileName))
                {
                    output.SetText(fileName);
                }
                else
                {
                    PgpHelper.CombinePath(path, fileName, output);
                }
            }
            else
            {
                output.SetText(path);
            }
        }

        static public bool IsAbsolutePath(string path)
        {
            ByteBuffer2 buffer = new ByteBuffer2();
            buffer.SetText(path);
            // Null or empty text is not absolute.
            if (buffer.CountBytes() == 0)
            {
                return false;
            }
            else if (buffer.StartsWith("\\") || buffer.StartsWith("/"))
            {
                return true;
            }
            else if (buffer.IndexOf(':') == 1)
            {
                return true;
            }

            return false;
        }

        static public bool IsUri(string path)
        {
            // The result is FileHandle's IsDirectory answer for the path.
            FileHandle handle = new FileHandle(path);
            return handle.IsDirectory();
        }

        static public bool IsNetworkPath(string path)
        {
            // The result is FileHandle's Exists answer for the path.
            FileHandle handle = new FileHandle(path);
            return handle.Exists();
        }

        static public void AppendTrailingSeparator(string path, ByteBuffer2 output)
        {
            // Whatever output held is replaced with path; an empty path leaves output empty, with
            // no separator added.
            output.SetText(path);
            if (output.CountBytes() == 0)
            {
                return;
            }
            else if (!output.EndsWithIgnoreCase("\\") && !output.EndsWithIgnoreCase("/"))
            {
                output.AppendChar(PgpHelper.separatorChar);
            }
        }

        static public void CombinePath(string directory, string fileName, ByteBuffer2 output)
        {
            output.Reset();
            // Directory "keys" and fileName "k.asc" give "keys", separatorChar and "k.asc"; an
            // empty directory gives the file name alone.
            PgpHelper.AppendTrailingSeparator(directory, output);
            output.AppendString(fileName);
        }

        static public void ReadFileInto(string fileName, ByteBuffer2 output)
        {
            int count = 0;
            // The file is read in 4096-byte chunks until ReadOrMinusOne returns zero or less. Each
            // chunk is passed with its real byte count, so a short last read adds only the bytes
            // actually read. Output is not cleared first.
            byte[] buffer = new byte[4096];
            FileInputStream stream = null;

            try
            {
                stream = new FileInputStream(fileName);
                while ((count = stream.ReadOrMinusOne(buffer)) > 0)
                {
                    output.SetFromStart(buffer, count);
                }
            }
            catch (IOException ex)
            {
                // An IOException from opening or reading becomes code 115 with the original
                // message.
                throw new CodedException(115, "Read key file error: " + CodedException.GetMessage(ex));
            }
            finally
            {
                // The stream is closed on every exit path, and an IOException from Close is
                // ignored so that it cannot replace an earlier exception.
                if (stream != null)
                {
                    try
                    {
                        stream.Close();
                    }
                    catch (IOException)
                    {
                    }
                }
            }
        }

        static public int GetStringLength(string value)
        {
            // Null counts as length 0.
            if (PgpHelper.IsNullOrEmpty(value))
            {
                return 0;
            }
            else
            {
                return value.Length;
            }
        }

        static public void TrimLineEndings(ByteBuffer2 buffer)
        {
            // CR and LF bytes are removed from both ends in any mix, one byte at a time, while
            // inner line breaks stay. For "\r\nabc\n\r" the result is "abc".
            while (buffer.StartsWith("\r") || buffer.StartsWith("\n"))
            {
                buffer.RemoveHead(1);
            }
            while (buffer.EndsWithIgnoreCase("\r") || buffer.EndsWithIgnoreCase("\n"))
            {
                buffer.KeepRange(0, buffer.CountBytes() - 1);
            }
        }

        static public void AppendCrLf(byte[] data, int count, ByteBuffer2 output)
        {
            char current;

            for (int index = 0; index < count; index++)
            {
                // Each byte is taken as one character; there is no multi-byte decoding.
                current = (char)data[index];
                // A CR is inserted before each LF not already preceded by CR, so "a\nb\r\nc"
                // becomes "a\r\nb\r\nc". An LF at index 0 always gets one, since there is no
                // previous byte.
                if (current == '\n')
                {
                    if (index == 0)
                    {
                        output.AppendChar('\r');
                    }
                    else
                    {
                        if (data[index - 1] != '\r')
                        {
                            output.AppendChar('\r');
                        }
                    }
                }
                output.AppendChar(current);
            }
        }

        /// <summary>
        /// Strips spaces and tabs from the end of every line, treating the whole input as final so
        /// nothing is held back.
        /// </summary>
        static public void NormalizeLineEndings(ByteBuffer2 input, ByteBuffer2 output)
        {
            PgpHelper.SplitLines(input.GetBuffer(), input.CountBytes(), true, output, null);
        }

        static public void SplitLines(byte[] data, int count, bool isFinal, ByteBuffer2 output, ByteBuffer2 remainder)
        {
            char current;
            int lineStart = 0;
            int contentEnd = 0;
            byte[] chunk = null;

            // A tail held back by an earlier non-final call is placed in front of the new data, so
            // a line split across calls is processed whole.
            if (remainder != null && remainder.CountBytes() > 0)
            {
                chunk = new byte[count];
                ArrayUtil.Copy(data, 0, chunk, 0, count);
                count += remainder.CountBytes();

                data = new byte[count];
                ArrayUtil.Copy(remainder.GetBuffer(), 0, data, 0, remainder.CountBytes());
                ArrayUtil.Copy(chunk, 0, data, remainder.CountBytes(), chunk.Length);
            }
            // contentEnd marks the position just past the last byte that is neither space nor tab.
            // At each CR or LF only data[lineStart..contentEnd) is written, which drops trailing
            // blanks. On a blank line contentEnd still points into an earlier line, so contentEnd
            // > lineStart is false and only the break is written.
            for (int index = 0; index < count; index++)
            {
                current = (char)data[index];
                if (current == '\r' || current == '\n')
                {
                    if (contentEnd > lineStart)
                    {
                        chunk = new byte[contentEnd - lineStart];
                        ArrayUtil.Copy(data, lineStart, chunk, 0, chunk.Length);
                        output.Append(chunk);
                    }
                    // Each CR and LF is copied as is, so CR LF pairs and lone breaks keep their
                    // form.
                    output.AppendChar(current);
                    lineStart = index + 1;
                }
                else if (current != ' ' && current != '\t')
                {
                    contentEnd = index + 1;
                }
            }

            // Handles the bytes after the last break. On a final call they are written with
            // trailing spaces and tabs removed; otherwise they go into remainder for the next
            // call. With isFinal true, "ab  \r\ncd \t" gives "ab\r\ncd".
            if (lineStart < count)
            {
                chunk = new byte[count - lineStart];
                ArrayUtil.Copy(data, lineStart, chunk, 0, chunk.Length);
                if (isFinal)
                {
                    int end = chunk.Length - 1;
                    while (end >= 0 && (chunk[end] == ' ' || chunk[end] == '\t'))
                    {
                        end--;
                    }
                    output.SetFromStart(chunk, end + 1);
                }
                else if (remainder != null)
                {
                    remainder.Append(chunk);
                }
            }
            else if (remainder != null)
            {
                // Input that ends on a break leaves nothing pending, so remainder is emptied.
                remainder.Reset();
            }
        }

        /// <summary>
        /// Returns true if the given string is null or empty. 
        /// </summary>
        static public bool IsNullOrEmpty(string value)
        {
            return (value == null || value.Length <= 0);
        }

        static public string GetPgpPacketError(int code)
        {
            // Maps the error codes thrown with CodedException to messages; a code not listed gives
            // an empty string.
            switch (code)
            {
                case 105:
                    return "Cannot decode PGP Packet.";
                case 106:
                    return "Cannot encode PGP Packet.";
                case 107:
                    return "Unknown PGP Packet tag.";
                case 112:
                    return "Feature not supported.";
                case 113:
                    return "Secret data was not encrypted.";
                case 101:
                    return "Cannot decode ASCII Armor data.";
                case 102:
                    return "Unknown ASCII Armor data type.";
                case 103:
                    return "Checksum failed.";
                case 104:
                    return "Unknown ASCII Armor header.";
                case 114:
                    return "Cannot find the key.";
                case 121:
                    return "Invalid UserId.";
                case 122:
                    return "Invalid passphrase.";
                case 123:
                    return "Data encryption failed.";
                case 120:
                    return "Cannot create signature.";
                case 128:
                    return "Invalid key usage.";
                case 129:
                    return "Component is busy.";
                case 111:
                    return "Internal error.";
                case 131:
                    return "Data is not compressed.";
                case 141:
                    return "No input data.";
                case 130:
                    return "Cannot decrypt data.";
                default:
                    return "";
            }
        }

        static public void AppendLongBytes(ByteBuffer2 output, long value, int length)
        {
            // The value is written into exactly length bytes by StringUtil2.WriteBigEndian, and
            // those bytes are then appended.
            byte[] bytes = new byte[length];
            StringUtil2.WriteBigEndian(value, bytes, 0, length);
            output.Append(bytes);
        }

        static public int ReadInt32(byte[] data, int offset, int length)
        {
            return StringUtil2.GetInt(data, offset, length);
        }

        static public void AppendEncoded(ByteBuffer2 output, byte[] data, int offset, int length)
        {
            // Each byte becomes one character through StringUtil2.ToLatin1String before being
            // appended as text.
            output.AppendString(StringUtil2.ToLatin1String(data, offset, length));
        }

        static public void AppendParsedBytes(ByteBuffer2 output, string text)
        {
            // Text is encoded as UTF-8; StringToKey.DeriveKey passes the passphrase through here.
            output.Append(StringUtil2.GetUtf8Bytes(text));
        }

        static public void AppendFileName(string path, ByteBuffer2 output)
        {
            // Only the file-name part from Path.GetFileName is kept, replacing output, so
            // "dir/key.asc" gives "key.asc".
            output.SetText(Path.GetFileName(path));
        }

        static public bool IsBitSet(byte value, int bit)
        {
            // Bit 0 is the least significant, so IsBitSet(0x40, 6) is true.
            return ((value & (1 << bit)) != 0);
        }

        static public void CopyBytes(byte[] source, int sourceOffset, byte[] destination, int destinationOffset, int count)
        {
            Platform.CopyBytes(source, sourceOffset, destination, destinationOffset, count);
        }

        static public int MinOf(int first, int second)
        {
            // When the two values are equal, second is returned.
            if (first >= second)
            {
                return second;
            } else
            {
                return first;
            }
        }

        static public void ConvertEncoding(ByteBuffer2 buffer, string fromEncoding, string toEncoding)
        {
            // Empty buffers are left alone.
            if (buffer.CountBytes() <= 0)
            {
                return;
            }

            // Null or empty encoding names fall back to the WebName of StringUtil2's default
            // encoding.
            if (StringUtil2.IsNullOrEmpty(fromEncoding))
            {
                fromEncoding = StringUtil2.GetDefaultEncoding().WebName;
            }
            if (StringUtil2.IsNullOrEmpty(toEncoding))
            {
                toEncoding = StringUtil2.GetDefaultEncoding().WebName;
            }
            // Names are compared ignoring case, so "UTF-8" against "utf-8" makes this a no-op.
            if (StringUtil2.EqualsIgnoreCase(fromEncoding, toEncoding))
            {
                return;
            }

            // The whole buffer is decoded with fromEncoding, and the result is re-encoded with
            // toEncoding and handed to Append.
            string text = StringUtil2.GetString(buffer.GetBuffer(), fromEncoding);
            buffer.Append(StringUtil2.GetBytes(text, toEncoding));
        }

        static public int GetKeySizeBits(int algorithm)
        {
            // Key size in bits for each symmetric code, using the same codes as GetSymmetricName.
            // For example, 2 (TripleDES) is 192, and 9 (AES256) and 10 (Twofish) are 256. Code 0
            // and any unlisted code give 0.
            switch (algorithm)
            {
                case 0:
                    return 0;
                case 1:
                    return 128;
                case 2:
                    return 192;
                case 3:
                    return 128;
                case 4:
                    return 128;
                case 7:
                    return 128;
                case 8:
                    return 192;
                case 9:
                    return 256;
                case 10:
                    return 256;
                default:
                    return 0;
            }
        }

        static public bool ContainsByte(byte[] data, int count, byte value)
        {
            // Null data or a count of zero or less gives false without scanning.
            if (data == null || count <= 0)
            {
                return false;
            }
            for (int index = 0; index < count; index++)
            {
                if (data[index] == value)
                {
                    return true;
                }
            }
            return false;
        }

        static public bool IsAlphanumeric(char value)
        {
            // Only ASCII letters and digits count; accented letters and other Unicode letters and
            // digits give false.
            if (value >= 'a' && value <= 'z')
            {
                return true;
            }
            if (value >= 'A' && value <= 'Z')
            {
                return true;
            }
            if (value >= '0' && value <= '9')
            {
                return true;
            }
            return false;
        }

        static public string GetSignatureTypeName(int type)
        {
            // Any value not listed gives a marker text instead of an exception.
            switch (type)
            {
                case 0:
                    return "Signature of a binary document";
                case 1:
                    return "Signature of a canonical text document";
                case 2:
                    return "Standalone signature";
                case 16:
                    return "Generic certification of a User ID and Public-Key packet";
                case 17:
                    return "Persona certification of a User ID and Public-Key packet";
                case 18:
                    return "Casual certification of a User ID and Public-Key packet";
                case 19:
                    return "Positive certification of a User ID and Public-Key packet";
                case 24:
                    return "Subkey Binding Signature";
                case 25:
                    return "Primary Key Binding Signature";
                case 31:
                    return "Signature directly on a key";
                case 32:
                    return "Key revocation signature";
                case 40:
                    return "Subkey revocation signature";
                case 48:
                    return "Certification revocation signature";
                case 64:
                    return "Timestamp signature";
                case 80:
                    return "Third-Party Confirmation signature";
                default:
                    return "Unsupported Signature Type!!!";
            }
        }

        static public string GetPacketTypeName(int tag)
        {
            // Tags 15 and 16, like any tag not listed, give the marker text.
            switch (tag)
            {
                case 1:
                    return "Public-Key Encrypted Session Key Packet";
                case 2:
                    return "Signature Packet";
                case 3:
                    return "Symmetric-Key Encrypted Session Key Packet";
                case 4:
                    return "One-Pass Signature Packet";
                case 5:
                    return "Secret-Key Packet";
                case 6:
                    return "Public-Key Packet";
                case 7:
                    return "Secret-Subkey Packet";
                case 8:
                    return "Compressed Data Packet";
                case 9:
                    return "Symmetrically Encrypted Data Packet";
                case 10:
                    return "Marker Packet (Obsolete Literal Packet)";
                case 11:
                    return "Literal Data Packet";
                case 12:
                    return "Trust Packet";
                case 13:
                    return "User ID Packet";
                case 14:
                    return "Public-Subkey Packet";
                case 17:
                    return "User Attribute Packet";
                case 18:
                    return "Symmetrically Encrypted Integrity Protected Data Packet";
                case 19:
                    return "Modification Detection Code Packet";
                default:
                    return "UNKNOWN Packet!!!";
            }
        }

        static public string GetSubpacketTypeName(int type)
        {
            // Subpacket types 11, 21 and 22 are the ones FormatAlgorithmList can expand.
            switch (type)
            {
                case 2:
                    return "Signature Creation Time";
                case 3:
                    return "Signature Expiration Time";
                case 4:
                    return "Exportable Certification";
                case 5:
                    return "Trust Signature";
                case 6:
                    return "Regular Expression";
                case 7:
                    return "Revocable";
                case 9:
                    return "Key Expiration Time";
                case 10:
                    return "Placeholder for backward compatibility";
                case 11:
                    return "Preferred Symmetric Algorithms";
                case 12:
                    return "Revocation Key";
                case 16:
                    return "Issuer";
                case 20:
                    return "Notation Data";
                case 21:
                    return "Preferred Hash Algorithms";
                case 22:
                    return "Preferred Compression Algorithms";
                case 23:
                    return "Key Server Preferences";
                case 24:
                    return "Preferred Key Server";
                case 25:
                    return "Primary User ID";
                case 26:
                    return "Policy URI";
                case 27:
                    return "Key Flags";
                case 28:
                    return "Signer's User ID";
                case 29:
                    return "Reason for Revocation";
                case 30:
                    return "Features";
                case 31:
                    return "Signature Target";
                case 32:
                    return "Embedded Signature";
                default:
                    return "UNKNOWN Subpacket!!!";
            }
        }

        static public byte ParseHashAlgorithm(string name)
        {
            if (PgpHelper.IsNullOrEmpty(name))
            {
                // A null or empty name gives the first entry of PgpConstants.PreferredCiphers
                // instead of throwing.
                return PgpConstants.PreferredCiphers[0];
            }

            ByteBuffer2 buffer = new ByteBuffer2();
            buffer.SetText(name);
            // Upper-casing makes the match ignore case, so "sha256" and "Sha256" both give 8. Each
            // name matches GetHashName's text for the same code.
            buffer.ToUpper();
            if (buffer.TextEquals("MD5"))
            {
                return 1;
            }
            if (buffer.TextEquals("SHA1"))
            {
                return 2;
            }
            if (buffer.TextEquals("RIPEMD160"))
            {
                return 3;
            }
            if (buffer.TextEquals("SHA256"))
            {
                return 8;
            }
            if (buffer.TextEquals("SHA384"))
            {
                return 9;
            }
            if (buffer.TextEquals("SHA512"))
            {
                return 10;
            }
            if (buffer.TextEquals("SHA224"))
            {
                return 11;
            }
            // Any other name throws code 126.
            throw new CodedException(126, "Unknown hash: " + name + ".");
        }

        static public byte ParsePublicKeyAlgorithm(string name)
        {
            if (PgpHelper.IsNullOrEmpty(name))
            {
                // A null or empty name gives 1, the RSA code.
                return 1;
            }

            ByteBuffer2 buffer = new ByteBuffer2();
            buffer.SetText(name);
            buffer.ToUpper();
            if (buffer.TextEquals("RSA"))
            {
                return 1;
            }
            if (buffer.TextEquals("RSA ENCRYPT-ONLY"))
            {
                return 2;
            }
            if (buffer.TextEquals("RSA SIGN-ONLY"))
            {
                return 3;
            }
            if (buffer.TextEquals("ELGAMAL"))
            {
                return 16;
            }
            if (buffer.TextEquals("DSA"))
            {
                return 17;
            }

            // An unknown name throws code 109; SelectHashAlgorithm catches this.
            throw new CodedException(109, "Unknown public-key algorithm: " + name + ".");
        }

        static public byte ParseSymmetricAlgorithm(string name)
        {
            if (PgpHelper.IsNullOrEmpty(name))
            {
                // A null or empty name gives the first entry of PgpConstants.PreferredHashes.
                return PgpConstants.PreferredHashes[0];
            }

            ByteBuffer2 buffer = new ByteBuffer2();
            buffer.SetText(name);
            buffer.ToUpper();
            if (buffer.TextEquals("PLAINTEXT"))
            {
                return 0;
            }
            if (buffer.TextEquals("IDEA"))
            {
                return 1;
            }
            // Two spellings are accepted for each of these, and GetSymmetricName's "TripleDES" and
            // "CAST5" parse back to 2 and 3.
            if (buffer.TextEquals("TRIPLEDES") || buffer.TextEquals("3DES"))
            {
                return 2;
            }
            if (buffer.TextEquals("CAST5") || buffer.TextEquals("CAST"))
            {
                return 3;
            }
            if (buffer.TextEquals("BLOWFISH"))
            {
                return 4;
            }
            if (buffer.TextEquals("AES128"))
            {
                return 7;
            }
            if (buffer.TextEquals("AES192"))
            {
                return 8;
            }
            if (buffer.TextEquals("AES256"))
            {
                return 9;
            }
            if (buffer.TextEquals("TWOFISH"))
            {
                return 10;
            }
            throw new CodedException(109, "Unknown symmetric algorithm: " + name + ".");
        }

        static public void AppendCreationTime(int seconds, long time, ByteBuffer2 output)
        {
            // Nothing is written when seconds is zero or negative. Otherwise seconds is multiplied
            // by 1000 before being added to time, so time is in milliseconds, and the sum is
            // formatted as day, month and year with a 24-hour clock.
            if (seconds > 0)
            {
                PgpHelper.AppendFormattedDate(time + (seconds * 1000L), "dd-MMM-yyyy HH:mm:ss", output);
            }
        }

        static public void AppendFormattedDate(long time, string format, ByteBuffer2 output)
        {
            // The stored time becomes a date through FromUnixTime, and the text CommandEncoder.d
            // returns for that date and format is appended.
            output.AppendString(CommandEncoder.d(PgpHelper.FromUnixTime(time).v(), format));
        }

        static public void AppendSaltString(byte[] data, int count, ByteBuffer2 output)
        {
            // Calls StringUtil2.Encode with the argument 8, and AppendSaltFromString calls Decode
            // with the same 8; the two must keep the same argument for salts to round-trip.
            output.AppendString(StringUtil2.ToLatin1String(StringUtil2.Encode(8, data, true)));
        }

        static public void AppendSaltFromString(string text, ByteBuffer2 output)
        {
            output.Append(StringUtil2.Decode(8, StringUtil2.GetLatin1Bytes(text)));
        }

        static public string GetLiteralFormatName(int format)
        {
            // format is compared with character codes, so 'b' (98) gives "Binary".
            switch (format)
            {
                case 'b':
                    return "Binary";
                case 't':
                    return "Text";
                case 'u':
                    return "UTF8";
                case 'l':
                    return "Local";

                default:
                    return "Unsupported Literal Format!!!";
            }
        }

        static public void AppendKeyFlags(int flags, ByteBuffer2 output)
        {
            // The starting length is remembered so that only this call's trailing ", " is removed.
            int start = output.CountBytes();

            if ((flags & 1) != 0) 
            {
                output.AppendString("Certifying other Certificates, ");
            }
            if ((flags & 2) != 0) 
            {
                output.AppendString("Signing Emails and Files, ");
            }
            // Bits 4 and 8 share one encryption phrase, written once even when both are set; bit
            // 64 produces no text.
            if ((flags & 4) != 0 || (flags & 8) != 0) 
            {
                output.AppendString("Encrypting Emails and Files, ");
            }
            if ((flags & 16) != 0) 
            {
                output.AppendString("Split Key, ");
            }
            if ((flags & 32) != 0) 
            {
                output.AppendString("Authenticate against Servers, ");
            }
            if ((flags & 128) != 0) 
            {
                output.AppendString("Group Key, ");
            }
            // If anything was added, the last two bytes, the final ", ", are dropped. Flags 3 give
            // "Certifying other Certificates, Signing Emails and Files", and flags 0 add nothing.
            if (output.CountBytes() > start) 
            {
                output.KeepRange(0, output.CountBytes() - 2);
            }
        }

        // Base
        static public int GetHashDigestSize(int algorithm)
        {
            // Sizes are in bits; SelectHashAlgorithm compares them with minBits. An unknown code
            // throws 126, with GetHashName's fallback text in the message.
            switch (algorithm)
            {
                case 1:
                    return 128;
                case 2:
                    return 160;
                case 3:
                    return 160;
                case 8:
                    return 256;
                case 9:
                    return 384;
                case 10:
                    return 512;
                case 11:
                    return 224;
                default:
                    throw new CodedException(126, "Unknown hash: " + GetHashName(algorithm) + ".");
            }
        }

        static public string GetHashName(int algorithm)
        {
            // These names are what CreateHashAlgorithm passes to CryptographyHelper, and
            // ParseHashAlgorithm accepts each one back.
            switch (algorithm)
            {
                case 1:
                    return "MD5";
                case 2:
                    return "SHA1";
                case 3:
                    return "RIPEMD160";
                case 8:
                    return "SHA256";
                case 9:
                    return "SHA384";
                case 10:
                    return "SHA512";
                case 11:
                    return "SHA224";
                default:
                    return "Unsupported Hash Algorithm!!!";
            }
        }

        static public string GetPublicKeyName(int algorithm)
        {
            // 255 has a name here, but ParsePublicKeyAlgorithm has no entry for it.
            switch (algorithm)
            {
                case 1:
                    return "RSA";
                case 2:
                    return "RSA Encrypt-Only";
                case 3:
                    return "RSA Sign-Only";
                case 16:
                    return "ElGamal";
                case 17:
                    return "DSA";
                case 255:
                    return "RSA-Legacy";

                default:
                    return "Unsupported public-key Algorithm!!!";
            }
        }

        static public byte ParseCompressionAlgorithm(string name)
        {
            if (PgpHelper.IsNullOrEmpty(name))
            {
                // A null or empty name gives the first entry of
                // PgpConstants.PreferredCompressions.
                return PgpConstants.PreferredCompressions[0];
            }

            ByteBuffer2 buffer = new ByteBuffer2();
            buffer.SetText(name);
            buffer.ToUpper();
            // "UNCOMPRESSED" is accepted so that GetCompressionName's "Uncompressed" parses back
            // to 0.
            if (buffer.TextEquals("NONE") || buffer.TextEquals("UNCOMPRESSED"))
            {
                return 0;
            }
            if (buffer.TextEquals("ZIP"))
            {
                return 1;
            }
            if (buffer.TextEquals("ZLIB"))
            {
                return 2;
            }
            if (buffer.TextEquals("BZIP2"))
            {
                return 3;
            }

            throw new CodedException(109, "Unknown compression algorithm: " + name + ".");
        }

        static public string GetCompressionName(int algorithm)
        {
            switch (algorithm)
            {
                case 0:
                    return "Uncompressed";
                case 1:
                    return "ZIP";
                case 2:
                    return "ZLIB";
                case 3:
                    return "BZip2";
                default:
                    return "UNKNOWN Compression Algorithm!!!";
            }
        }

        static public string GetSymmetricName(int algorithm)
        {
            // CreateSymmetricCipher builds the cipher by these names and uses them in its FIPS
            // error, and ParseSymmetricAlgorithm accepts each one back.
            switch (algorithm)
            {
                case 0:
                    return "Plaintext";
                case 1:
                    return "IDEA";
                case 2:
                    return "TripleDES";
                case 3:
                    return "CAST5";
                case 4:
                    return "Blowfish";
                case 7:
                    return "AES128";
                case 8:
                    return "AES192";
                case 9:
                    return "AES256";
                case 10:
                    return "Twofish";
                default:
                    return "UNKNOWN Symmetric-Key Algorithm!!!";
            }
        }

        static public string FormatAlgorithmList(int subpacketType, byte[] algorithms)
        {
            ByteBuffer2 result = new ByteBuffer2();
            // algorithms must not be null; its length sets how many names are joined.
            int count = algorithms.Length;
            // The subpacket type chooses the name table: 11 for symmetric, 21 for hash and 22 for
            // compression, matching GetSubpacketTypeName. Type 11 with [9, 7] gives "AES256,
            // AES128", with no separator after the last name.
            switch (subpacketType)
            {
                case 11:
                    for (int index = 0; index < count; index++)
                    {
                        result.AppendString(PgpHelper.GetSymmetricName(algorithms[index]));
                        result.AppendString(index == count - 1 ? "" : ", ");
                    }
                    break;
                case 21:
                    for (int index = 0; index < count; index++)
                    {
                        result.AppendString(PgpHelper.GetHashName(algorithms[index]));
                        result.AppendString(index == count - 1 ? "" : ", ");
                    }
                    break;
                case 22:
                    for (int index = 0; index < count; index++)
                    {
                        result.AppendString(PgpHelper.GetCompressionName(algorithms[index]));
                        result.AppendString(index == count - 1 ? "" : ", ");
                    }
                    break;
                default:
                    // Any other subpacket type gives an empty string.
                    return "";
            }
            return result.GetText();
        }
    }
}
