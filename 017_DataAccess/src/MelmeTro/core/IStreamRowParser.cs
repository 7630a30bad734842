/*
 * Per-column and per-row callbacks for a streaming parse, each given the context.
 */
namespace MelmeTro.core
{
    public interface IStreamRowParser
    {
        void FireColumn(MIRORELContext ctx);
        void FireRow(MIRORELContext ctx);
    }
}
