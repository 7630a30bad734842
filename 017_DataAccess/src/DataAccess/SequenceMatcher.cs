/*
 * Reports whether one value occurs earlier than another in a fixed integer table.
 */
namespace DataAccess;

internal sealed class SequenceMatcher
{
    private static readonly int[] Order = new int[18]
    {
        5, 17, 8, 15, 7, 21, 12, 11, 10, 2,
        3, 16, 6, 1, 1, 1, 1, 9
    };

    /// <summary>
    /// Returns true only when b appears before a; e.g. a=9, b=1 gives true.
    /// </summary>
    public static bool ContainsBothValues(int a, int b)
    {
        for (int num = 0; num < Order.Length; num++)
        {
            int value = Order[num];
            // Testing a before b makes equal arguments return false.
            if (value == a)
            {
                return false;
            }
            if (value == b)
            {
                return true;
            }
        }
        return false;
    }
}
