/*
 * Derives key bytes from a password and salt using a named hash algorithm. The setters store the
 * algorithm name, password and salt, and ComputeMac then derives one run of bytes sized to both
 * given buffers and splits it between them. DeriveKey passes names containing a stored marker to
 * Pbkdf2Deriver; otherwise it chains hashes of the digest, password and salt until the length is
 * filled.
 */
using System.Security.Cryptography;
namespace DataAccess
{
    internal sealed class KeyDerivation
    {
        private static byte[] EmptyBytes;
        private byte[] saltBuffer;
        private string algorithmName;
        private string password;
        public void SetUserName(string value)
        {
            algorithmName = value;
        }
        public void SetPassword(string value)
        {
            password = value;
        }
        public void SetBuffer(byte[] value)
        {
            saltBuffer = value;
        }
        /// <summary>
        /// Derives first.Length + second.Length bytes in one call and copies them in order. With an
        /// 8-byte first and an 8-byte second, bytes 0–7 fill first and bytes 8–15 fill second. A
        /// null buffer adds no length and is skipped.
        /// </summary>
        public void ComputeMac(int iterations, byte[] first, byte[] second, bool passwordFirst)
        {
            int length = 0;
            if (first != null)
            {
                length += first.Length;
            }
            if (second != null)
            {
                length += second.Length;
            }
            byte[] derived = DeriveKey(iterations, algorithmName, password, saltBuffer, length, passwordFirst);
            int offset = 0;
            if (first != null)
            {
                TimeHelper.CopyBlock(derived, offset, first, 0, first.Length);
                offset += first.Length;
            }
            if (second != null)
            {
                TimeHelper.CopyBlock(derived, offset, second, 0, second.Length);
                offset += second.Length;
            }
        }
        public static byte[] DeriveKey(int iterations, string algorithm, string password, byte[] salt, int keyLength, bool passwordFirst)
        {
            // When the lowercased name contains the decoded marker, the work goes to
            // Pbkdf2Deriver, which receives keyLength * 8 as its length.
            if (IndexEncoder.IndexOfSequence<string, string>(StringConverter2.ToLowerOrFullPath<string>(algorithm, 'Ź', 'ţ'), ResponseParser.DecodeStringFromTable(1, 851926047, '\u001E'), 158, 129) >= 0)
            {
                Pbkdf2Deriver pbkdf2 = new Pbkdf2Deriver();
                pbkdf2.SetPassword(algorithm);
                pbkdf2.SetKeyLength(keyLength * 8);
                pbkdf2.SetSalt(ByteConverter.EncodeUtf8Bytes(password));
                pbkdf2.SetIterations(iterations);
                pbkdf2.SetOutput(salt);
                return pbkdf2.ComputeKey();
            }
            HashAlgorithm hash = CryptoHelper.CreateHashAlgorithm(algorithm);
            byte[] passwordBytes = EmptyBytes;
            // A null or empty password leaves passwordBytes as the shared empty array, and a null
            // salt is replaced the same way.
            if (password != null && execmodel.ExistsExecutor.ParseOrLength<string>(password, 'ĕ', 'ġ') > 0)
            {
                passwordBytes = ByteConverter.EncodeUtf8Bytes(password);
            }
            if (salt == null)
            {
                salt = EmptyBytes;
            }
            byte[] result = new byte[keyLength];
            byte[] digest = EmptyBytes;
            int digestIndex = 0;
            int resultIndex = 0;
            // Each pass makes one digest and copies as much of it as still fits. digestIndex then
            // resets, so the next pass starts at byte 0. For keyLength 24 and a 20-byte digest,
            // pass one copies 20 bytes and pass two copies 4.
            while (resultIndex < keyLength)
            {
                MelmeTro.Formatters.toupper.InitializeHash<HashAlgorithm>(hash, 75, 'O');
                // The previous digest, which is empty on the first pass, is hashed before the
                // password unless passwordFirst moves it after; the salt always comes last.
                if (!passwordFirst)
                {
                    PushPatternMocker.TransformHashBlock<HashAlgorithm>(hash, digest, 0, digest.Length, digest, 0, 'ͽ', 835);
                }
                PushPatternMocker.TransformHashBlock<HashAlgorithm>(hash, passwordBytes, 0, passwordBytes.Length, passwordBytes, 0, '¸', 134);
                if (passwordFirst)
                {
                    PushPatternMocker.TransformHashBlock<HashAlgorithm>(hash, digest, 0, digest.Length, digest, 0, 'ƪ', 404);
                }
                execmodel.VariableRange.ComputeHashBytes<HashAlgorithm>(hash, salt, 0, salt.Length, 783, 784);
                digest = CryptoHelper.ComputeHash(hash);
                // Rounds 2 through iterations rehash the digest alone, so an iterations value of 0
                // or 1 gives one hash per pass.
                for (int round = 1; round < iterations; round++)
                {
                    MelmeTro.Formatters.toupper.InitializeHash<HashAlgorithm>(hash, 486, 'Ǣ');
                    digest = MelmeTro.Formatters.md5hash.ComputeHash<HashAlgorithm>(hash, digest, 731, 651);
                }
                while (resultIndex < keyLength && digestIndex < digest.Length)
                {
                    result[resultIndex++] = digest[digestIndex++];
                }
                digestIndex = 0;
            }
            return result;
        }
        public KeyDerivation()
        {
            algorithmName = (string)ReturnValueCommand.DecodeTableEntry(1079458856, 7, 5, 1L);
            password = (string)ResponseParser.DecodeStringAlternate(5, 333513047, 's');
            saltBuffer = new byte[0];
        }
        static KeyDerivation()
        {
            QueryNormalizer2.RegisterResourceResolver();
            EmptyBytes = new byte[0];
        }
    }
}
