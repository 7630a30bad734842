/*
 * Value that points to a window, with overlapped windows by index, their dimension and an expiry
 * check.
 */
namespace execmodel
{
    public interface IWindowPointer : IValue
    {
        IWindowPointer GetOverlappedWindow(int index);
        int GetOverlappedDimension();
        bool IsExpired();
    }
}
