/*
 * Callback fired when a repeated element ends, with the parse context.
 */
using EvdeFen.Sql;

namespace MelmeTro.core
{
    public interface IStreamParser
    {
        void FireEndRepeatedElement(MIRORELContext ctx);
    }
}
