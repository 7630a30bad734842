/*
 * Token wrapping a single integer return status, passing a fixed token code to its base.
 */
namespace TDS.Core
{
    using MelmeTro.core;
    using MelmeTro.core.j2cs;

    public sealed class TDS_ReturnStatus : TDS_Token
    {
        public readonly int Value;
        public TDS_ReturnStatus(int value) : base(121)
        {
            Value = value;
        }
    }
}
