using System;
using MelmeTro.core.j2cs;

namespace MelmeTro.core
{
    /** 
     * {@summary <p>
     * This interface is used for transforming from a tabular structure to a hierachical object structure for modern database. </p> }
     */
    public interface IVectorTransform 
    {
        /** 
         * {@summary <p>
         * Transform a specified key to hierarchical the primitive key.</p> }
         * {@param key @{link String} Specified key.}
         * {@returns {@link String} the key transformed. }
         */
        String TransformKey(String key);
    }
}
