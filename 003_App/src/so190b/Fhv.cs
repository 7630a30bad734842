/*
 * Declares a sealed subtype of cbZ that passes a code and text unchanged to its base constructor.
 */
namespace so190b
{
    internal sealed class Fhv : cbZ
    {
        public Fhv(int code, string text) : base(code, text)
        {
        }
    }
}
