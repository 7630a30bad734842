using System.Collections.Generic;
using MelmeTro.core.j2cs;

namespace execmodel
{
    /**
     * Java like interface provides methods for building a key operator used for sort.
     */
    public interface ISortedKey : IList<IValue>, IValue
    {
        /// <summary>
        /// A sort key made of values, and itself usable as a value.
        /// </summary>
        int Id();
        IValue Get(int index);
        void Append(IValue v);
        /// <summary>
        /// Returns a negative, zero or positive result, in the same way as CompareTo.
        /// </summary>
        int CompareToKey(ISortedKey key);
    }
}
