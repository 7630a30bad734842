/*
 * Abstract base for window-pointer values that keep an expired flag and answer overlap queries by
 * returning the instance itself only at dimension zero or below.
 */
using MelmeTro.core.j2cs;
using execmodel;

namespace DataAccess
{
    internal abstract class WindowPointerValue : Value, IWindowPointer, IValue
    {
        internal object windowState;
        internal int windowSize;
        internal int windowOffset;
        internal bool expiredFlag;

        virtual public IWindowPointer GetOverlappedWindow(int dimension)
        {
            // GetOverlappedWindow(0) returns this, and GetOverlappedWindow(1) returns null.
            return (dimension > 0) ? null : this;
        }
        virtual public int GetOverlappedDimension() { return 1; }

        public bool IsExpired() { return expiredFlag; }
        /// <summary>
        /// Nothing in this class clears the flag once it is set.
        /// </summary>
        public virtual void Expire() { expiredFlag = true; }
    }
}
