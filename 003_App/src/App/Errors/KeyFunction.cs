/*
 * Sealed Wvv subclass passing name and node unchanged to its base constructor.
 */
namespace App.Errors
{
    internal sealed class KeyFunction : Wvv
    {
        public KeyFunction(string name, Wvn node) : base(name, node)
        {
        }
    }
}
