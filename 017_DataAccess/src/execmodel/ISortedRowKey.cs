/*
 * Row that compares to other rows and links to a next one, forming a chain.
 */
namespace execmodel
{
    public interface ISortedRowKey : IRow
    {
        int CompareTo(ISortedRowKey row);
        ISortedRowKey GetNext();
        void LinkNext(ISortedRowKey row);
    }
}
