/*
 * Exposes WasNull as a bool, telling whether the value last read was null.
 */
using EvdeFen.Sql;
using MelmeTro.core.j2cs;

namespace MelmeTro.core
{
    public interface IWasNullSupport
    {
        bool WasNull();
    }
}
