/*
 * Report flags, with both verbose and sorted output on by default.
 */
namespace Aggregates
{
    internal sealed class ReportOptions
    {
        public bool Verbose = true;

        public bool Sorted = true;
    }
}
