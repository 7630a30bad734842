/*
 * Holds a login acknowledgement in readonly fields that the constructor sets once, and it hands a
 * fixed token code to the base class.
 */
namespace TDS.Core
{
    using MelmeTro.core;
    using MelmeTro.core.j2cs;

    public sealed class TDS_LOGINACK : TDS_Token
    {

        public readonly long TDSVersion;
        public readonly string ProgName;
        public readonly byte[] ProgVersion;
        public readonly byte InterfaceVal;
        public TDS_LOGINACK(byte interfaceVal, long tdsVersion, string progName, byte[] progVersion) : base(173)
        {
            InterfaceVal = interfaceVal;
            TDSVersion = tdsVersion;
            ProgName = progName;
            // The array reference is stored as passed, so the caller's later changes to it show
            // through.
            ProgVersion = progVersion;
        }
    }
}
