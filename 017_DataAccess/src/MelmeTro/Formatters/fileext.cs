/*
 * Declares fileext, a subclass of getfileext that adds no members or overrides.
 */
namespace MelmeTro.Formatters
{
    public class fileext: getfileext
    {
    }
}
