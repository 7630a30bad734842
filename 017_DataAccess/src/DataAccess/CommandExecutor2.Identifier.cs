/*
 * Passes the identifier to BuildConnectionString with true and returns its result as text.
 */
namespace DataAccess
{
internal sealed partial class CommandExecutor2 : TransferChannel
{
    public string ParseIdentifier(string identifier)
    {
        var result = default(System.IComparable);

        result = BuildConnectionString(identifier, true);

        // Returns null if the result is not a string.
        return result as string;
    }
}}
