/*
 * List of plug operand sources with a settable external length and a list of active sources.
 */
using MelmeTro.core.j2cs;

namespace execmodel
{
    public interface ISourceList
    {
        int ExternalLength();
        void SetExternalLength(int count);
        void AddSource(IPlugOperand column);
        JavaArrayList<IPlugOperand> ActiveSources();
    }
}
