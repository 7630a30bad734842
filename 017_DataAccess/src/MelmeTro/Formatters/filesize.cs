/*
 * Declares filesize, a subclass of getfilesize that adds no members or overrides.
 */
namespace MelmeTro.Formatters
{
    public class filesize : getfilesize
    {
    }
}
