/*
 * Wraps one symmetric cipher and one hash algorithm in a context described by a name, numeric ids
 * and flags. The constructors store those values, mostly in a shared KeyEntry. When asked to
 * register, they also put the context in a lookup keyed by id and may add it to a list. Initialize
 * must run before the cipher, hash and transform members are used. It creates the cipher from the
 * stored algorithm name and obtains the hash. Callers then set key, IV and HMAC key and run data
 * through the lazily cached encryptor or decryptor.
 */
namespace DataAccess
{
    using System.Collections;
    using System.Security.Cryptography;
    using MelmeTro.core;

    internal sealed partial class CryptoContext2
    {
        /// <summary>
        /// Delegates with register set to true, so contexts built this way are always stored under
        /// their id.
        /// </summary>
        public CryptoContext2(string name, int id, int cipherKind, int keyKind, string algorithm, int hashBits, int flags, int lookup) : this(name, id, cipherKind, keyKind, algorithm, hashBits, flags, lookup, true)
        {
        }

        /// <summary>
        /// Supplies 0x300 as the version stored in revision.
        /// </summary>
        public CryptoContext2(string name, int id, int cipherKind, int keyKind, string algorithm, int hashBits, int flags, int lookup, bool register) : this(name, id, cipherKind, keyKind, algorithm, hashBits, flags, lookup, 0x300, register)
        {
        }

        /// <summary>
        /// Holds the label, ids, flags, created algorithm, cached decryptor and salt; most getters
        /// below read from it.
        /// </summary>
        private FileRecord.KeyEntry settings = new FileRecord.KeyEntry();

        public CryptoContext2(string name, int id, int cipherKind, int keyKind, string algorithm, int hashBits, int flags, int lookup, int version, bool register)
        {
            this.settings.Label = name;
            this.settings.First = id;
            this.blockIndex = cipherKind;
            this.settings.Second = keyKind;
            this.settings.Third = flags;
            this.KeyedLookup = lookup;
            this.algorithmName = algorithm;
            // Integer division turns bits into bytes, e.g. 256 gives 32 and 12 gives 1;
            // GetBlockSize returns this value.
            this.hashSizeBytes = hashBits / 8;
            this.revision = version;
            if (register)
            {
                NetworkUtilities.SetDictionaryValue(cachedValues, id, this);
                // Listing needs both tests: no id bits set in 0xff0000 (0x1301 passes, 0x010001
                // does not) and a blockIndex other than 9, 10 or 15.
                if ((id & 0xff0000) == 0 && !this.IsModeAllowed())
                {
                    ValueResultSet.AddToList<object, ArrayList>(contextList, this, 170, 155);
                }
            }
        }

        public void Initialize(bool option)
        {
            // The as-cast yields null for any result that is not a SymmetricAlgorithm, and the
            // check below turns that into an exception.
            this.settings.Algorithm = CreateSymmetricAlgorithm(this.algorithmName, option) as SymmetricAlgorithm;
            if (this.settings.Algorithm == null)
            {
                throw new CryptographicException(ConditionNormalizer2.ConcatOrReplace<string, string, string>(StringResolver.DecodeString(11L, null, 0x3afeaa2a, 8), this.algorithmName, ConnectionOption.DecodeString(1, 0x426381b4, 6), '͖', 0x33c));
            }
            // CBC with no padding is forced only on algorithms that are not a BlockCipher; a
            // BlockCipher that is also an AssemblyLoadingCipher gets SetFlag instead.
            if (!this.IsEncryptorReady())
            {
                CryptoHelpers.ApplyCipherMode(this.settings.Algorithm, CipherMode.CBC);
                CryptoHelpers.ApplyPaddingMode(this.settings.Algorithm, PaddingMode.None);
            }
            else if (this.settings.Algorithm is AssemblyLoadingCipher)
            {
                ((AssemblyLoadingCipher)this.settings.Algorithm).SetFlag(true);
            }
            // hasher is assigned last, so GetHashSize, SetInitVector and ComputeHash need
            // Initialize to have completed.
            this.hasher = this.GetHashAlgorithm();
        }

        public string GetPasswordText()
        {
            return this.algorithmName;
        }

        public int GetHashSize()
        {
            return CryptoHelpers.GetHashSize(this.hasher) / 8;
        }

        public int GetCipherMode()
        {
            return DaemonDataSourceFactory.GetBlockPadding<SymmetricAlgorithm>(this.settings.Algorithm, 0x2a, 0x6a);
        }

        public int GetBlockSize()
        {
            return this.hashSizeBytes;
        }

        public int GetPaddingMode()
        {
            // Before finalization this is hashSizeBytes; afterwards it is 8 when the name equals
            // the compared string and 16 otherwise.
            if (!this.IsFinalized())
            {
                return this.GetBlockSize();
            }
            if (SmpSessionTable.KeysEqual<string, string>(this.algorithmName, MIMEPart.Ⴃ(null, 8, '{', 0x10a0508a), '\u0380', 'Ϯ'))
            {
                return 8;
            }
            return 0x10;
        }

        public int GetKeySize()
        {
            // These three ids always give 12; any other id takes the bit count from GetCipherMode,
            // e.g. 128 becomes 16.
            if (this.settings.First == 0x1301 || this.settings.First == 0x1302 || this.settings.First == 0x1303)
            {
                return 12;
            }
            return this.GetCipherMode() / 8;
        }

        public int GetKeyType()
        {
            return this.blockIndex;
        }

        public string GetKeyName()
        {
            // Groups of blockIndex values map to one of four strings; any unlisted value,
            // including 0, returns null.
            switch (this.GetKeyType())
            {
                case 3:
                case 4:
                case 13:
                case 14:
                    return ReturnValueCommand.DecodeTableEntry(0x4067d6ef, 17, 3, 3L);

                case 5:
                case 8:
                case 11:
                case 12:
                    return MelmeTro.Formatters.toitalic.Ⴃ(0x3b195437, '\u0018', 4);

                case 9:
                case 10:
                    return ResponseParser.DecodeStringAlternate(0, 0x13e194a9, 'y');

                case 1:
                case 2:
                case 6:
                case 7:
                case 15:
                    return nsoftware.IPWorks.ECertMgr.Ⴍ(12, 4, 0x283f2fa5);

                default:
                    return null;
            }
        }

        public void SetKeyAndIv(byte[] data, byte[] optionalData)
        {
            // The key is replaced only for non-empty optionalData, so null or empty keeps the
            // current key, while data always becomes the IV.
            if (optionalData != null && optionalData.Length > 0)
            {
                CryptoHelpers.ApplyKeyBytes(this.settings.Algorithm, optionalData);
            }
            CryptoHelpers.ApplyInitVector(this.settings.Algorithm, data);
        }

        public byte[] GetSymmetricKey()
        {
            return CryptoHelpers.GetSymmetricKey(this.settings.Algorithm) as byte[];
        }

        public void SetInitVector(byte[] value)
        {
            // The value becomes the hasher's HMAC key, and the same array reference is kept for
            // GetInitVector.
            CryptoHelpers.ApplyHmacKey(this.hasher, value);
            this.buffer = value;
        }

        public void SetSalt(byte[] value)
        {
            // Stores the caller's array reference without copying, so later changes to it show
            // through GetSalt.
            this.settings.Buffer = value;
        }

        public byte[] GetSalt()
        {
            return this.settings.Buffer;
        }

        public int GetIvLength()
        {
            // 16 for BlockCipher algorithms, 0 for every other algorithm.
            if (this.IsEncryptorReady())
            {
                return 0x10;
            }
            return 0;
        }

        public byte[] GetInitVector()
        {
            return this.buffer;
        }

        public bool IsSymmetricAlgorithm()
        {
            return this.settings.Algorithm is BlockCipherAlgorithm2;
        }

        public bool IsEncryptorReady()
        {
            return this.settings.Algorithm is BlockCipher;
        }

        public ICryptoTransform GetEncryptor()
        {
            // Created on first call only, so every later call returns the same transform object
            // and its state.
            if (this.cryptoTransform == null)
            {
                this.cryptoTransform = EncryptorFactory.CreateEncryptor<SymmetricAlgorithm>(this.settings.Algorithm, 'ƌ', 'Ǳ');
            }
            return this.cryptoTransform;
        }

        public ICryptoTransform GetDecryptor()
        {
            // The decryptor is cached in settings.Transform, so later calls return the same transform.
            if (this.settings.Transform == null)
            {
                this.settings.Transform = (ICryptoTransform)ServiceForm.CreateDecryptor<SymmetricAlgorithm>(this.settings.Algorithm, ';', 801);
            }
            return this.settings.Transform as ICryptoTransform;
        }

        public byte[] GetDefaultKey()
        {
            // A key kind of 1 selects EntropyA; any other value, including 0, selects EntropyB.
            if (this.settings.Second == 1)
            {
                return EntropyA;
            }
            return EntropyB;
        }

        public byte[] GetAltKey()
        {
            // Same selection rule as GetDefaultKey, over the second pair of arrays.
            if (this.settings.Second == 1)
            {
                return EntropyC;
            }
            return EntropyD;
        }

        public string GetKeyDescription()
        {
            // Key kinds 1 to 5 each map to a string; anything else returns null.
            switch (this.settings.Second)
            {
                case 1:
                    return ReturnValueCommand.DecodeTableEntry(0x4068342a, 5, 7, 8L);

                case 2:
                    return ReturnValueCommand.DecodeTableEntry(0x40680ba1, 27, 2, 8L);

                case 3:
                    return ResponseParser.DecodeStringAlternate(2, 0x13e17c87, 'â');

                case 4:
                    return nsoftware.IPWorks.ECertMgr.Ⴍ(7, 0, 0x283f2a7e);

                case 5:
                    return MelmeTro.Formatters.toitalic.Ⴃ(0x3b1922be, '¯', 4);

                default:
                    return null;
            }
        }

        public int GetKeyBits()
        {
            return this.settings.Second;
        }

        public byte[] ComputeHash(byte[] data)
        {
            return MelmeTro.Formatters.md5hash.ComputeHash<HashAlgorithm>(this.hasher, data, 0x305, 0x355) as byte[];
        }

        public void EncryptBlocks(byte[] key, byte[] iv, byte[] extra)
        {
            // Non-BlockCipher algorithms are left untouched.
            if (!this.IsEncryptorReady())
            {
                return;
            }
            // Without extra data, the cached encryptor is reset with key and iv. With extra data,
            // the cached decryptor receives it instead. Either cast throws InvalidCastException if
            // the cached transform is of another type.
            if (extra == null || extra.Length <= 0)
            {
                BlockCipherTransform transform = (BlockCipherTransform)this.GetEncryptor();
                transform.ResetState(key, iv, 0x80);
            }
            else
            {
                ModeTransformBase transform = (ModeTransformBase)this.GetDecryptor();
                transform.ApplyIv(key, iv, extra, 0x80);
            }
        }

        public byte[] DecryptBlocks(byte[] data)
        {
            ICryptoTransform transform = this.GetEncryptor();
            byte[] result = data;
            // result aliases data, so the input array is overwritten in place with the transformed
            // bytes.
            transform.TransformBlock(data, 0, data.Length, result, 0);
            if (this.IsEncryptorReady())
            {
                // For a BlockCipher, finishing with an empty final block can add bytes. Output is
                // the in-place result, then the final block, then the transform's GetOutput bytes,
                // in that order.
                byte[] finalBlock = transform.TransformFinalBlock(DataChannelBase.EmptyBytes, 0, 0);
                result = CipherTables.ConcatThreeBytes(result, finalBlock, ((ICryptoStreamTransform)transform).GetOutput());
            }
            return result;
        }

        public byte[] DecryptFinal(byte[] data)
        {
            ICryptoTransform transform = this.GetDecryptor();
            byte[] result = data;
            // As above, the caller's array is overwritten in place.
            transform.TransformBlock(data, 0, data.Length, result, 0);
            if (this.IsEncryptorReady())
            {
                byte[] finalBlock = transform.TransformFinalBlock(DataChannelBase.EmptyBytes, 0, 0);
                // Unlike DecryptBlocks, only the in-place result and the final block are joined;
                // no extra output is appended.
                result = CipherTables.ConcatBytes(result, finalBlock);
            }
            return result;
        }

        public int GetMode()
        {
            return this.settings.First;
        }

        public bool IsModeAllowed()
        {
            // True only for blockIndex 9, 10 or 15; the constructor keeps such contexts out of
            // contextList.
            return this.blockIndex == 9 || this.blockIndex == 10 || this.blockIndex == 15;
        }

        public bool IsKeyTypeAllowed()
        {
            // True for exactly seven blockIndex values; all others, including 0, give false.
            return this.blockIndex == 1
                || this.blockIndex == 2
                || this.blockIndex == 4
                || this.blockIndex == 7
                || this.blockIndex == 8
                || this.blockIndex == 14
                || this.blockIndex == 12;
        }
    }
}
