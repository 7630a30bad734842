/*
 * Wraps a provider object created from a named type and reaches its methods by reflection,
 * exposing name lists and algorithm factories through the CryptoProvider overrides. It also
 * defines a 64-bit block cipher algorithm that rejects keys found in two fixed byte tables, and
 * the encryptor transform that cipher builds. Every reflective call goes through InvokeMethod,
 * which adjusts the method name, finds the method from the runtime types of the target and
 * arguments, and turns any failure into a CryptographicException. GetAllowedNames and CreateDigest
 * catch that exception to fall back to another call. Each class registers a resource resolver in
 * its static constructor, which runs once before the type's first use.
 */
namespace DataAccess {
    internal sealed class AlgorithmProvider : CryptoProvider {
        /// <summary>
        /// Returns the name unchanged when ClassifyCharacter accepts its first character. Otherwise
        /// only that first character is replaced by the MixChars result and the rest of the name is
        /// kept.
        /// </summary>
        private static string NormalizeMethodName(string methodName) {
            char first = EvdeFen.Sql.SqlMergeUpdateSpec.CharAt<string>(methodName, 0, 'κ', 980);
            bool isNormalized = TDS.Core.TDS_ENVCHANGE.ClassifyCharacter(first, 852, '͆');
            if (!isNormalized) {
                methodName = string.Concat((object)PagedResultSet.PageBuffer2.MixChars(first, '\u0019', 48), (object)methodName.Substring(1));
            }
            return methodName;
        }
        /// <summary>
        /// The method is looked up from the target's resolved type and one resolved type per
        /// argument, so the arguments' runtime types choose the overload.
        /// </summary>
        private static object InvokeMethod(object target, string methodName, object[] args) {
            object result;
            try {
                methodName = NormalizeMethodName(methodName);
                // A null args array leaves this empty type array in place for the lookup and is
                // passed on as null to the invoke.
                System.Type[] argumentTypes = new System.Type[0];
                if (args != null) {
                    argumentTypes = new System.Type[args.Length];
                    for (int i = 0; i < args.Length; i++) {
                        argumentTypes[i] = TypeRouter.ResolveType<object>(args[i], 137, 181);
                    }
                }
                System.Type targetType = TypeRouter.ResolveType<object>(target, 204, 240);
                System.Reflection.MethodBase method = MelmeTro.Formatters.xmldecode.GetMethodInfo<string, System.Type>(targetType, methodName, argumentTypes, 2, ')');
                // If the looked-up member is not a MethodInfo, this cast throws, and the catch
                // below turns that into the same CryptographicException.
                result = RuntimeProxies.Invoke<object, System.Reflection.MethodBase>((System.Reflection.MethodInfo)method, target, args, 890, 790);
            } catch (System.Exception) {
                throw new System.Security.Cryptography.CryptographicException(MelmeTro.core.MIMEPart.Ⴃ(null, 8, '©', 278921287) + methodName + ResponseParser.DecodeStringAlternate(1, 333545593, '\u001A'));
            }
            return result;
        }
        /// <summary>
        /// Calls a one-string-argument factory method on the target. On failure it rethrows with a
        /// message that holds both the description and the requested argument.
        /// </summary>
        private static object InvokeFactory(object target, string methodName, string argument, string description) {
            object result;
            try {
                result = InvokeMethod(target, methodName, new object[] { argument });
            } catch (System.Exception ex) {
                // The six parts alternate fixed text with the description, the argument and the
                // caught exception's message, and are joined in this order.
                string[] parts = new string[6];
                parts[0] = MelmeTro.core.ConnectionOption.DecodeString(11, 1116046176, 7);
                parts[1] = description;
                parts[2] = MelmeTro.Formatters.toitalic.Ⴃ(991511361, 'p', 6);
                parts[3] = argument;
                parts[4] = MelmeTro.core.ConnectionOption.DecodeString(10, 1116039203, 2);
                parts[5] = AppException.GetMessage(ex);
                throw new System.Security.Cryptography.CryptographicException(nsoftware.IPWorksSSH.ESExec.ConcatValues(parts, 767, 732));
            }
            return result;
        }
        private string providerName = ResponseParser.DecodeStringAlternate(4, 333513046, 'A');
        private object provider = null;
        /// <summary>
        /// The provider instance comes from the type found by name, and the stored provider name
        /// becomes that same type name.
        /// </summary>
        public AlgorithmProvider(string typeName) {
            provider = CryptoProvider.CreateFromType(MelmeTro.Formatters.toutc.GetTypeByName<string>(typeName, 'ƥ', 493));
            providerName = typeName;
        }
        public override string GetProviderName() {
            return providerName;
        }
        public override System.Collections.IList GetReservedNames() {
            return (System.Collections.IList)InvokeMethod(provider, ReturnValueCommand.DecodeTableEntry(1079441849, 3, 2, 2L), null);
        }
        public override System.Collections.IList GetBlockedNames() {
            return (System.Collections.IList)InvokeMethod(provider, StringResolver.DecodeString(15L, null, 994140051, 4), null);
        }
        /// <summary>
        /// InvokeMethod raises CryptographicException for every failure, so any failure of the
        /// first call returns GetBlockedNames instead. If that call also fails, its exception
        /// propagates.
        /// </summary>
        public override System.Collections.IList GetAllowedNames() {
            System.Collections.IList names;
            try {
                names = (System.Collections.IList)InvokeMethod(provider, ResponseParser.DecodeStringFromTable(1, 851926934, '\u0087'), null);
            } catch (System.Security.Cryptography.CryptographicException) {
                names = this.GetBlockedNames();
            }
            return names;
        }
        public override System.Collections.IList GetDeniedNames() {
            return (System.Collections.IList)InvokeMethod(provider, ResponseParser.DecodeStringFromTable(5, 851926969, '\u0084'), null);
        }
        public override System.Collections.IList GetTrustedNames() {
            return (System.Collections.IList)InvokeMethod(provider, MelmeTro.Formatters.toitalic.Ⴃ(991511378, 'Ë', 8), null);
        }
        public override System.Collections.IList GetExcludedNames() {
            return (System.Collections.IList)InvokeMethod(provider, MelmeTro.core.ConnectionOption.DecodeString(11, 1116046211, 4), null);
        }
        /// <summary>
        /// Each factory passes the algorithm name through InvokeFactory and casts the returned
        /// object. A result of another type makes the cast throw InvalidCastException, outside
        /// InvokeFactory's wrapping.
        /// </summary>
        public override System.Security.Cryptography.AsymmetricAlgorithm CreateAsymmetric(string a) {
            return (System.Security.Cryptography.AsymmetricAlgorithm)InvokeFactory(provider, nsoftware.IPWorks.ECertMgr.Ⴍ(5, 5, 675227389), a, MelmeTro.core.ConnectionOption.DecodeString(10, 1116046265, 5));
        }
        public override System.Security.Cryptography.HashAlgorithm CreateHash(string a) {
            return (System.Security.Cryptography.HashAlgorithm)InvokeFactory(provider, TDS.Core.TDS_Token.DecodeCachedString(typeof(StoredProcedureStatement), 6, 1094128595), a, nsoftware.IPWorks.ECertMgr.Ⴍ(9, 5, 675225876));
        }
        /// <summary>
        /// InvokeFactory wraps every failure as CryptographicException, so a failed digest lookup
        /// always retries through CreateHash with the same name.
        /// </summary>
        public override System.Security.Cryptography.HashAlgorithm CreateDigest(string a) {
            System.Security.Cryptography.HashAlgorithm algorithm;
            try {
                algorithm = (System.Security.Cryptography.HashAlgorithm)InvokeFactory(provider, TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.Formatters.tofiletime), 3, 1094128598), a, ResponseParser.DecodeStringAlternate(8, 333545500, '7'));
            } catch (System.Security.Cryptography.CryptographicException) {
                algorithm = this.CreateHash(a);
            }
            return algorithm;
        }
        public override System.Security.Cryptography.KeyedHashAlgorithm CreateKeyedHash(string a) {
            return (System.Security.Cryptography.KeyedHashAlgorithm)InvokeFactory(provider, MelmeTro.core.MIMEPart.Ⴃ(null, 7, 'Ó', 278921381), a, ResponseParser.DecodeStringAlternate(2, 333545483, 'j'));
        }
        public override System.Security.Cryptography.RandomNumberGenerator CreateRandom(string a) {
            return (System.Security.Cryptography.RandomNumberGenerator)InvokeFactory(provider, ReturnValueCommand.DecodeTableEntry(1079441878, 4, 3, 6L), a, MelmeTro.core.MIMEPart.Ⴃ(null, 6, '\u008F', 278921356));
        }
        public override System.Security.Cryptography.SymmetricAlgorithm CreateSymmetric(string a) {
            return (System.Security.Cryptography.SymmetricAlgorithm)InvokeFactory(provider, StringResolver.DecodeString(15L, null, 994140092, 8), a, MelmeTro.core.ConnectionOption.DecodeString(6, 1116046264, 4));
        }
        static AlgorithmProvider() {
            QueryNormalizer2.RegisterResourceResolver();
        }
    }
    /// <summary>
    /// The cipher accepts only a 64-bit key and a 64-bit block. Keys set through SetKeyBytes are
    /// checked against the weak and semi-weak tables.
    /// </summary>
    internal class DesAlgorithm : SymmetricCipherBase {
        private static byte[][] weakKeys;
        private static byte[][] semiWeakKeys;
        /// <summary>
        /// The KeySizes entries have equal minimum and maximum of 64 bits with step 0, so 64 is the
        /// single legal size. The defaults are CBC mode with no padding, so input must already fill
        /// whole 8-byte blocks.
        /// </summary>
        public DesAlgorithm() {
            LegalKeySizesValue = new System.Security.Cryptography.KeySizes[] { new System.Security.Cryptography.KeySizes(64, 64, 0) };
            LegalBlockSizesValue = new System.Security.Cryptography.KeySizes[] { new System.Security.Cryptography.KeySizes(64, 64, 0) };
            BlockSizeValue = 64;
            FeedbackSizeValue = 64;
            KeySizeValue = 64;
            ModeValue = System.Security.Cryptography.CipherMode.CBC;
            PaddingValue = System.Security.Cryptography.PaddingMode.None;
        }
        /// <summary>
        /// Mode, padding and feedback size are read from the current field values when the
        /// transform is created.
        /// </summary>
        public override System.Security.Cryptography.ICryptoTransform CreateDecryptor(byte[] a, byte[] b) {
            return new BlockCipherTransform2(a, b, ModeValue, PaddingValue, FeedbackSizeValue);
        }
        public override System.Security.Cryptography.ICryptoTransform CreateEncryptor(byte[] a, byte[] b) {
            return new DesEncryptor(a, b, ModeValue, PaddingValue, FeedbackSizeValue);
        }
        /// <summary>
        /// KeySizeValue / 8 gives 64 / 8 = 8 random bytes. Because they go through SetKeyBytes, a
        /// random key equal to a table row throws instead of being stored.
        /// </summary>
        public override void GenerateKey() {
            this.SetKeyBytes(CryptoHelpers.CreateRandomBytes(KeySizeValue / 8));
        }
        /// <summary>
        /// BlockSizeValue / 8 gives 8 random bytes.
        /// </summary>
        public override void GenerateIV() {
            this.SetIVBytes(CryptoHelpers.CreateRandomBytes(BlockSizeValue / 8));
        }
        /// <summary>
        /// Validation runs before the base stores the key, so a rejected key leaves the previous
        /// key in place.
        /// </summary>
        public override void SetKeyBytes(byte[] a) {
            ValidateKey(a, 0);
            base.SetKeyBytes(a);
        }
        /// <summary>
        /// Both table checks use offset 0.
        /// </summary>
        protected static void ValidateKey(byte[] a, int b) {
            if (MatchesWeakKey(a, 0) || MatchesSemiWeakKey(a, 0)) {
                throw new System.Security.Cryptography.CryptographicException(ResponseParser.DecodeStringFromTable(1, 851926854, 'g'));
            }
        }
        public static bool IsSemiWeakKey(byte[] a) {
            return MatchesSemiWeakKey(a, 0);
        }
        public static bool MatchesSemiWeakKey(byte[] a, int b) {
            return MatchesAny(semiWeakKeys, a, b);
        }
        public static bool IsWeakKey(byte[] a) {
            return MatchesWeakKey(a, 0);
        }
        public static bool MatchesWeakKey(byte[] a, int b) {
            return MatchesAny(weakKeys, a, b);
        }
        /// <summary>
        /// Compares exactly eight bytes of key, starting at offset, against each row. Bytes after
        /// those eight are ignored. For example, key {1,1,1,1,1,1,1,1} at offset 0 matches row 0 of
        /// the weak table, j reaches 8, and the method returns true. Key {1,1,1,1,1,1,1,2} stops at
        /// j = 7, so the next row is tried. A key with fewer than offset + 8 bytes throws
        /// IndexOutOfRangeException once its bytes match a row up to its end.
        /// </summary>
        private static bool MatchesAny(byte[][] table, byte[] key, int offset) {
            for (int i = 0; i < table.Length; i++) {
                int j = 0;
                while (j < 8 && table[i][j] == key[j + offset]) {
                    j++;
                }
                if (j == 8) {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Builds the tables once, before first use: four 8-byte rows for the weak check and twelve
        /// 8-byte rows for the semi-weak check.
        /// </summary>
        static DesAlgorithm() {
            QueryNormalizer2.RegisterResourceResolver();
            byte[][] weak = new byte[4][];
            weak[0] = new byte[]{1, 1, 1, 1, 1, 1, 1, 1};
            weak[1] = new byte[]{254, 254, 254, 254, 254, 254, 254, 254};
            weak[2] = new byte[]{31, 31, 31, 31, 14, 14, 14, 14};
            weak[3] = new byte[]{224, 224, 224, 224, 241, 241, 241, 241};
            weakKeys = weak;
            byte[][] semiWeak = new byte[12][];
            semiWeak[0] = new byte[]{1, 254, 1, 254, 1, 254, 1, 254};
            semiWeak[1] = new byte[]{254, 1, 254, 1, 254, 1, 254, 1};
            semiWeak[2] = new byte[]{31, 224, 31, 224, 14, 241, 14, 241};
            semiWeak[3] = new byte[]{224, 31, 224, 31, 241, 14, 241, 14};
            semiWeak[4] = new byte[]{1, 224, 1, 224, 1, 241, 1, 241};
            semiWeak[5] = new byte[]{224, 1, 224, 1, 241, 1, 241, 1};
            semiWeak[6] = new byte[]{31, 254, 31, 254, 14, 254, 14, 254};
            semiWeak[7] = new byte[]{254, 31, 254, 31, 254, 14, 254, 14};
            semiWeak[8] = new byte[]{1, 31, 1, 31, 1, 14, 1, 14};
            semiWeak[9] = new byte[]{31, 1, 31, 1, 14, 1, 14, 1};
            semiWeak[10] = new byte[]{224, 254, 224, 254, 241, 254, 241, 254};
            semiWeak[11] = new byte[]{254, 224, 254, 224, 254, 241, 254, 241};
            semiWeakKeys = semiWeak;
        }
    }
    /// <summary>
    /// Encrypts 8-byte blocks with a schedule of 32 words derived from the key. The base class,
    /// given the second constructor argument and the 8-byte sizes, drives the block handling.
    /// </summary>
    internal sealed class DesEncryptor : BlockCipherTransform {
        /// <summary>
        /// The key schedule is filled from the key starting at byte 0. EncryptBlock processes
        /// InputBuffer with this table.
        /// </summary>
        internal DesEncryptor(byte[] a, byte[] b, System.Security.Cryptography.CipherMode c, System.Security.Cryptography.PaddingMode d, int e) : base(b, 8, 8, c, d, e) {
            MixColumnTable = new uint[32];
            ByteWordConverter.BuildKeySchedule(a, 0, MixColumnTable);
            ReuseEnabled = true;
            MultiBlockEnabled = true;
        }
        protected override void EncryptBlock() {
            ByteWordConverter.EncryptBlock(InputBuffer, MixColumnTable);
        }
        static DesEncryptor() {
            QueryNormalizer2.RegisterResourceResolver();
        }
    }
}
