/*
 * Holds one mutable switch that starts off and callers set directly.
 */
namespace Aggregates
{
    internal sealed class FeatureFlags
    {
        public bool Enabled = false;
    }
}
