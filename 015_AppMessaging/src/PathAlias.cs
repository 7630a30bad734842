/*
 * Read-only pair of an alias Key and the Target path PathResolver puts in its place.
 */
namespace App.Messaging
{
    internal sealed class PathAlias
    {
        public readonly string Key;
        public readonly string Target;

        public PathAlias(string symbol, string value)
        {
            this.Key = symbol;
            this.Target = value;
        }
    }
}
