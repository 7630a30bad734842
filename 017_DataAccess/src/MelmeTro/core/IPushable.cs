/*
 * Receives a page of items together with that page's index.
 */
using MelmeTro.core.j2cs;

namespace MelmeTro.core
{
    public interface IPushable
    {
        void PushPage(int pageIndex, JavaArrayList<MIRORELItem> page);
    }
}
