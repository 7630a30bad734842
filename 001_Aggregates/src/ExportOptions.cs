/*
 * Export flags, with headers and quoting on and overwriting off by default.
 */
namespace Aggregates
{
    internal sealed class ExportOptions
    {
        public bool IncludeHeaders = true;

        public bool Quoted = true;

        public bool Overwrite = false;
    }
}
