/*
 * Holds a maximum and a minimum and tests integers against them, both inclusive; with a maximum of
 * 1, IsWithinMax(1) is true.
 */
namespace App.Messaging
{
  internal sealed class RssFieldRule
{
    private int max;


    private int min;

    internal RssFieldRule(int maxValue, int minValue)
    {
        max = maxValue;
        min = minValue;
    }

    public bool IsWithinMax(int value)
    {
        return value <= max;
    }

    public bool IsAboveMin(int value)
    {
        return value >= min;
    }
}
}
