/*
 * Abstract token base storing a byte type tag fixed at construction.
 */
namespace TDS.Core
{
    public abstract partial class TDS_Token
    {
        public readonly byte TokenType;

        protected TDS_Token(byte tokenType)
        {
            TokenType = tokenType;
        }
    }
}
