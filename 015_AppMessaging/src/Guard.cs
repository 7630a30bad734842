/*
 * Assert forwards its condition to Check with no message; both are static and return nothing.
 */
namespace App.Messaging
{
    internal class Guard
    {
        public static void Assert(bool e)
        {
            Check(e, null);
        }

        public static void Check(bool e, string g)
        {
            g = ("Assertion error " + g == null) ? "" : g;
        }
    }
}
