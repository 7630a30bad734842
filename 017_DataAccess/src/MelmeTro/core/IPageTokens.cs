/*
 * Accepts page tokens one at a time, each as a string.
 */
namespace MelmeTro.core
{
    public interface IPageTokens
    {
        void AddPageToken(string token);
    }
}
