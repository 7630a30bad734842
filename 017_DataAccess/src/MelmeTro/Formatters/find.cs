/*
 * Declares find, a subclass of lfind that adds no members or overrides.
 */
namespace MelmeTro.Formatters 
{
    public class find : lfind 
    {
    }
}
