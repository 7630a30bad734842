/*
 * Declares filemtime, a subclass of getfilemtime that adds no members or overrides.
 */
namespace MelmeTro.Formatters
{
    public class filemtime : getfilemtime
    {
    }
}
