/*
 * Sealed Wvv subclass forwarding name and node to its base, exposing a static marker string.
 */
namespace App.Errors
{
    internal sealed class ValueFunction : Wvv
    {
        public static string ValueOfFuncMarker = "VALUEOFFUNC";

        public ValueFunction(string name, Wvn node) : base(name, node)
        {
        }
    }
}
