/*
 * Incremental character parser that takes whole or ranged chunks through Add, then Reset or Close.
 */
namespace MelmeTro.core
{
    public interface IParser
    {
        void Add(char[] data);

        void Add(char[] data, int startIndex, int length);

        void Reset();

        void Close();
    }
}
