using System;
using MelmeTro.core.j2cs;

namespace MelmeTro.core
{
    /** 
     * {@summary <p>
     * Provides the means to express which JOIN operators are to be passed down to an adapter's backing component.</p> }
     */
    [System.Flags]
    public enum SupportedJoinOperators
    {
        /// <summary>
        /// None means no join operator is passed down.
        /// </summary>
        None = 0,
        Inner = 1 << 0,
        LeftOuter = 1 << 1,
        RightOuter = 1 << 2,
        FullOuter = 1 << 3
    }

}
