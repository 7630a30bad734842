/*
 * Declares filename, a subclass of getfilename that adds no members or overrides.
 */
namespace MelmeTro.Formatters
{
    public class filename : getfilename
    {
    }
}
