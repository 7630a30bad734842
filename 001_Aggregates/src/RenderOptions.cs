/*
 * Render flags, with header, footer and compact output all on by default.
 */
namespace Aggregates
{
    internal sealed class RenderOptions
    {
        public bool ShowHeader = true;

        public bool ShowFooter = true;

        public bool Compact = true;
    }
}
