/*
 * Resolves an integer key to a string, first reading a static Hashtable cache and otherwise
 * composing the string from decoded pieces. The class also declares per-instance state for a keyed
 * hash and a crypto transform, four public entropy byte arrays and a long run of static
 * CryptoContext2 slots. None of these fields is assigned in this part of the class, so callers
 * depend on other code having set them before use.
 */
using System.Collections;

namespace DataAccess
{
    internal sealed partial class CryptoContext2
    {
        /// <summary>
        /// Takes the key a and returns the cached string for it, or a newly composed one when the
        /// lookup gives nothing usable.
        /// </summary>
        internal static string ResolveString(int a)
        {
            // The explicit (string) cast throws InvalidCastException if the cache holds a
            // non-string value under this key, whereas a null value passes through unchanged.
            string comparable = (string)NetworkUtilities.GetDictionaryValue(keyCache, a);
            // flag is true only when the looked-up value is a non-empty string by StringDecoder's
            // test, and then the fallback is skipped.
            bool flag = !StringDecoder.IsNullOrEmpty(comparable);
            if (!flag)
            {
                // The fallback passes two decoded strings, the key a and the constants 46 and 57
                // to JoinStrings. The 'as string' conversion yields null rather than throwing when
                // the result is not a string. This result is not written back to keyCache, so a
                // later call with the same key runs the fallback again.
                comparable = SqlExpression2.JoinStrings<object, object, object>(TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.Formatters.sqlescape), 0, 1094132388), a, MelmeTro.core.ConnectionOption.DecodeString(3, 1116023026, 8), 46, 57) as string;
            }
            // The result may be null if both the cache lookup and the fallback produce no string.
            return comparable;
        }
        private static Hashtable cachedValues;
        private static ItemList contextList;
        /// <summary>
        /// Shared by all instances and read by ResolveString. Hashtable allows many readers
        /// alongside at most one writer, so concurrent writes need outside locking.
        /// </summary>
        private static Hashtable keyCache;
        private int blockIndex;
        private int KeyedLookup;
        private string algorithmName;
        private int hashSizeBytes;
        /// <summary>
        /// The keyed hash algorithm for an instance, held next to hashSizeBytes and buffer, which
        /// are meant to be read together with it.
        /// </summary>
        private System.Security.Cryptography.KeyedHashAlgorithm hasher;
        private byte[] buffer;
        private System.Security.Cryptography.ICryptoTransform cryptoTransform;
        private int revision;
        /// <summary>
        /// Public, static and mutable: any code can swap or change these arrays, and every instance
        /// sees the change.
        /// </summary>
        public static byte[] EntropyA;
        public static byte[] EntropyB;
        public static byte[] EntropyC;
        public static byte[] EntropyD;
        /// <summary>
        /// A single shared static slot. It is null until assigned elsewhere, and the same holds for
        /// every CryptoContext2 field after it, including Empty, HmacInstance, AesInstance,
        /// DesInstance and FifthEntry.
        /// </summary>
        internal static CryptoContext2 Instance01;
        internal static CryptoContext2 Instance02;
        internal static CryptoContext2 Instance03;
        internal static CryptoContext2 Instance04;
        internal static CryptoContext2 Instance05;
        internal static CryptoContext2 Instance06;
        internal static CryptoContext2 Instance07;
        internal static CryptoContext2 Instance08;
        internal static CryptoContext2 Instance09;
        internal static CryptoContext2 Instance10;
        internal static CryptoContext2 Empty;
        internal static CryptoContext2 Instance12;
        internal static CryptoContext2 Instance13;
        internal static CryptoContext2 Instance14;
        internal static CryptoContext2 Instance15;
        internal static CryptoContext2 Instance16;
        internal static CryptoContext2 Instance17;
        internal static CryptoContext2 Instance18;
        internal static CryptoContext2 Instance19;
        internal static CryptoContext2 Instance20;
        internal static CryptoContext2 Instance21;
        internal static CryptoContext2 Instance22;
        internal static CryptoContext2 Instance23;
        internal static CryptoContext2 Instance24;
        internal static CryptoContext2 Instance25;
        internal static CryptoContext2 Instance26;
        internal static CryptoContext2 Instance27;
        internal static CryptoContext2 Instance28;
        internal static CryptoContext2 Instance29;
        internal static CryptoContext2 Instance30;
        internal static CryptoContext2 Instance31;
        internal static CryptoContext2 Instance32;
        internal static CryptoContext2 Instance33;
        internal static CryptoContext2 Instance34;
        internal static CryptoContext2 Instance35;
        internal static CryptoContext2 Instance36;
        internal static CryptoContext2 Instance37;
        internal static CryptoContext2 Instance38;
        internal static CryptoContext2 Instance39;
        internal static CryptoContext2 Instance40;
        internal static CryptoContext2 Instance41;
        internal static CryptoContext2 Instance42;
        internal static CryptoContext2 HmacInstance;
        internal static CryptoContext2 Instance44;
        internal static CryptoContext2 AesInstance;
        internal static CryptoContext2 Instance46;
        internal static CryptoContext2 DesInstance;
        internal static CryptoContext2 Instance48;
        internal static CryptoContext2 Instance49;
        internal static CryptoContext2 Instance50;
        internal static CryptoContext2 Instance51;
        internal static CryptoContext2 Instance52;
        internal static CryptoContext2 Instance53;
        internal static CryptoContext2 Instance54;
        internal static CryptoContext2 Instance55;
        internal static CryptoContext2 Instance56;
        internal static CryptoContext2 Instance57;
        internal static CryptoContext2 Instance58;
        internal static CryptoContext2 Instance59;
        internal static CryptoContext2 Instance60;
        internal static CryptoContext2 Instance61;
        internal static CryptoContext2 Instance62;
        internal static CryptoContext2 Instance63;
        internal static CryptoContext2 Instance64;
        internal static CryptoContext2 Instance65;
        internal static CryptoContext2 Instance66;
        internal static CryptoContext2 Instance67;
        internal static CryptoContext2 Instance68;
        internal static CryptoContext2 Instance69;
        internal static CryptoContext2 Instance70;
        internal static CryptoContext2 Instance71;
        internal static CryptoContext2 Instance72;
        internal static CryptoContext2 Instance73;
        internal static CryptoContext2 FifthEntry;
        internal static CryptoContext2 Instance75;
        internal static CryptoContext2 Instance76;
        internal static CryptoContext2 Instance77;
    }
}
