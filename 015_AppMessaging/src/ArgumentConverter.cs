namespace App.Messaging
{
    /// <summary>
    /// The converter the SQL functions and the row cache read values with: each ValueConverter4
    /// method converts a value to one type and returns the given default for null.
    /// </summary>
    internal class ArgumentConverter : ValueConverter4
    {
    }
}
