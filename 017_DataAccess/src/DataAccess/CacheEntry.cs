/*
 * Describes cipher entries, each holding a handle, a mode, an algorithm name and an
 * ICryptoTransform encryptor, alongside shared static instances and static byte arrays.
 * ResolveString turns an integer key into text through a static lookup table, and builds a
 * fallback string when the table gives nothing usable.
 */
using EvdeFen.Functions;
using MelmeTro.core;
using System;
using TDS.Core;

namespace DataAccess
{
    internal sealed partial class CacheEntry
    {
        private static MelmeTro.core.j2cs.JavaHashtable ProviderTable;
        private static MelmeTro.core.j2cs.JavaVector Entries;
        /// <summary>
        /// Keyed by the integer passed to ResolveString, and its values are read back as strings.
        /// </summary>
        private static MelmeTro.core.j2cs.JavaHashtable lookupTable;

        private int Handle;

        private int Mode;

        private string AlgorithmName;

        /// <summary>
        /// This is an instance field, so each entry carries its own transform rather than sharing
        /// one through the static fields.
        /// </summary>
        private System.Security.Cryptography.ICryptoTransform Encryptor;

        public static byte[] DefaultKey;

        public static byte[] DefaultIv;

        public static byte[] Opad48;

        public static byte[] CipherBytes;

        /// <summary>
        /// These shared instances of this class are declared here without being assigned, so each
        /// one is null until something assigns it.
        /// </summary>
        internal static CacheEntry Descriptor01;

        internal static CacheEntry Aes;

        internal static CacheEntry Descriptor03;

        internal static CacheEntry Descriptor04;

        internal static CacheEntry Descriptor05;

        internal static CacheEntry Descriptor06;

        internal static CacheEntry Descriptor07;

        internal static CacheEntry Descriptor08;

        internal static CacheEntry Descriptor09;

        internal static CacheEntry Descriptor10;

        internal static CacheEntry Descriptor11;

        internal static CacheEntry Descriptor12;

        internal static CacheEntry Descriptor13;

        internal static CacheEntry Descriptor14;

        internal static CacheEntry Descriptor15;

        internal static CacheEntry Descriptor16;

        internal static CacheEntry Descriptor17;

        internal static CacheEntry Anchor;

        internal static CacheEntry Descriptor19;

        internal static CacheEntry Descriptor20;

        internal static CacheEntry Descriptor21;

        internal static CacheEntry Descriptor22;

        internal static CacheEntry Descriptor23;

        internal static CacheEntry Descriptor24;

        internal static CacheEntry Descriptor25;

        internal static CacheEntry Descriptor26;

        internal static CacheEntry Descriptor27;

        internal static CacheEntry Descriptor28;

        internal static CacheEntry Descriptor29;

        internal static CacheEntry Descriptor30;

        internal static CacheEntry Descriptor31;

        internal static CacheEntry Descriptor32;

        internal static CacheEntry Descriptor33;

        internal static CacheEntry Descriptor34;

        internal static CacheEntry Descriptor35;

        internal static CacheEntry Descriptor36;

        internal static CacheEntry Descriptor37;

        internal static CacheEntry Descriptor38;

        internal static CacheEntry Descriptor39;

        internal static CacheEntry Descriptor40;

        internal static CacheEntry Descriptor41;

        internal static CacheEntry Descriptor42;

        internal static CacheEntry Des;

        internal static CacheEntry Descriptor44;

        internal static CacheEntry Descriptor45;

        /// <summary>
        /// Returns the string stored for key a, or a composed fallback when the lookup text fails
        /// the null-or-empty check.
        /// </summary>
        internal static string ResolveString(int a)
        {
            // The explicit string cast makes a stored value of any other type throw here rather
            // than reach the check below.
            IConvertible value = (string)NetworkHelper.GetValue((System.Collections.IDictionary)lookupTable, (object)a);
            if (ByteConverter.IsNullOrEmptyText((object)value as string))
            {
                // The fallback passes two decoded strings and the key a itself to JoinStrings, so
                // the key is part of what gets composed.
                value = SqlExpression2.JoinStrings<object, object, object>(TDS_Token.DecodeCachedString(typeof(EOMONTH), 1, 1094132389), (object)a, ConnectionOption.DecodeString(9, 1116023038, 4), 1016, 1007);
            }
            // Uses 'as' rather than a cast, so if the value is not a string this returns null
            // instead of throwing.
            return (string)((object)value as string);
        }
    }
}
