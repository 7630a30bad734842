/*
 * Boundary state Inactive, ValuePropagation or Optimized, with implicit values 0 to 2.
 */
using EvdeFen.Sql;
using MelmeTro.core.j2cs;

namespace execmodel
{
    public enum BoundaryStatus
    {
        Inactive,
        ValuePropagation,
        Optimized
    }
}
