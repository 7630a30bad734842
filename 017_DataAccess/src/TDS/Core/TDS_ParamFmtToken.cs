/*
 * Token holding a length, a parameter length and a list of per-parameter format records, all set
 * once in the constructor.
 */
namespace TDS.Core
{
    using MelmeTro.core;
    using MelmeTro.core.j2cs;

    public sealed class TDS_ParamFmtToken : TDS_Token
    {
        public readonly int packetLen;
        public readonly int paramLength;
        public readonly JavaArrayList<TDS_ParamsFMt> paramsFMt;
        public TDS_ParamFmtToken(int length, int paramLength, JavaArrayList<TDS_ParamsFMt> paramsFMt) : base(236)
        {
            // The constructor's length argument is stored here.
            packetLen = length;
            this.paramLength = paramLength;
            this.paramsFMt = paramsFMt;
        }
    }
}
