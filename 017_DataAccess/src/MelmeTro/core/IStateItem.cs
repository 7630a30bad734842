/*
 * Item whose only operation is Close, for state that has to be ended.
 */
namespace MelmeTro.core
{
    public interface IStateItem
    {
        void Close();
    }
}
