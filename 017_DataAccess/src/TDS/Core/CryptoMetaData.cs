/*
 * Immutable record of one value's encryption metadata: user type, type info, algorithm
 * identifiers, algorithm name and normalization version, each set once by the constructor and
 * exposed as a readonly field.
 */
using System;

namespace TDS.Core
{
    public sealed class CryptoMetaData
    {
        public readonly long UserType;
        public readonly TDS_TYPE_INFO TypeInfo;
        public readonly byte EncryptionAlgo;
        public readonly String AlgoName;
        public readonly byte EncryptionAlgoType;
        public readonly byte NormVersion;

        /// <summary>
        /// No argument is checked, so a null AlgoName or Typeinfo is stored as given.
        /// </summary>
        public CryptoMetaData(long UserType, TDS_TYPE_INFO Typeinfo, byte EncryptionAlgo, 
            String AlgoName, byte EncryptionAlgoType, byte NormVersion)
        {
            this.UserType = UserType;
            this.TypeInfo = Typeinfo;
            this.EncryptionAlgo = EncryptionAlgo;
            this.AlgoName = AlgoName;
            this.EncryptionAlgoType = EncryptionAlgoType;
            this.NormVersion = NormVersion;
        }
    }
}
