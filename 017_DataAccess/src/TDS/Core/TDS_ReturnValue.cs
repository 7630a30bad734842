/*
 * Immutable token for one returned parameter, holding its name, ordinal, status, user type, flags,
 * type info, encryption metadata and value. The base constructor receives the return-value token
 * id cast to a byte, which tags the object as that token kind.
 */
using System;

namespace TDS.Core
{
    public sealed class TDS_ReturnValue : TDS_Token
    {
        public readonly string ParamName;
        public readonly int ParamOrdinal;
        public readonly byte Status;
        /// <summary>
        /// A long holds every unsigned 32-bit value, up to 4294967295, without going negative.
        /// </summary>
        public readonly long UserType; // ULONG = UINT32
        public readonly short Flags;
        //B_VARCHAR TYPE_INFO [variable-length]
        public readonly TDS_TYPE_INFO TypeInfo;
        public readonly CryptoMetaData CryptoData;
        public readonly object Value; // e.g. [OutputDataType] XX [OutputVlen] [Data]

        /// <summary>
        /// The CrytoData argument is stored in CryptoData, and no argument is validated, so nulls
        /// pass through unchanged.
        /// </summary>
        public TDS_ReturnValue(string ParamName, int ParamOrdinal, byte Status, long UserType,
            short Flags, TDS_TYPE_INFO TypeInfo, CryptoMetaData CrytoData, object Value)
            : base((byte)TDS_TOKEN.TDS_RETURNVALUE)
        {
            this.ParamName = ParamName;
            this.ParamOrdinal = ParamOrdinal;
            this.Status = Status;
            this.UserType = UserType;
            this.Flags = Flags;
            this.TypeInfo = TypeInfo;
            this.CryptoData = CrytoData;
            this.Value = Value;
        }
    }
}
