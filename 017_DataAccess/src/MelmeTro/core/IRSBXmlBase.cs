/*
 * Callbacks for the end of a repeated element and for emitted output items.
 */
using MelmeTro.core.j2cs;

namespace MelmeTro.core
{
    public interface IRSBXmlBase
    {
        void FireEndRepeatedElement(MIRORELContext ctx);
        void FireOutputItems(JavaArrayList<MIRORELItem> items);
    }
}
