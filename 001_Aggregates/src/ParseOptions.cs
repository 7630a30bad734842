/*
 * Parse flags, with empty values allowed, spaces trimmed and strict mode off by default.
 */
namespace Aggregates
{
    internal sealed class ParseOptions
    {
        public bool AllowEmpty = true;

        public bool TrimSpaces = true;

        public bool StrictMode = false;
    }
}
