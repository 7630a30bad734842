/*
 * Abstract base that holds a raw key array and requires subclasses to turn one string into another
 * and report validity. The nested CipherState and CipherBlock types only hold fields.
 */
namespace DataAccess
{
    internal abstract class CipherBase2
    {
        internal sealed class CipherState
        {
            internal bool Active;
            internal long Timestamp;
            internal long CipherKey;
        }


        /// <summary>
        /// Auto layout lets the runtime reorder these fields, so code must not depend on their
        /// order in memory.
        /// </summary>
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto)]
        internal struct CipherBlock
        {
            internal int Offset;
            internal DeflateCodec Mode;
            internal bool IsFinal;
        }

        internal byte[] Key;

        public abstract string Transform(string value);
        public abstract bool IsValid();

        protected CipherBase2() { }
    }
}
