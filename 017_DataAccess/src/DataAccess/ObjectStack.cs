/*
 * A last-in, first-out stack of objects backed by an ArrayList, with its own count field placing
 * the top at index count - 1. Push passes the item to a list helper and increments count. Pop
 * reads the item at the top, passes the same index to a purge helper, and then decrements count,
 * so count must stay in step with the list. GetAt, Fetch and SetAt reach any index directly, and
 * GetRowValue reads a DataRow column by name.
 */
namespace DataAccess
{
    using MelmeTro.core;
    using System.Collections;
    using System.Data;

    internal sealed class ObjectStack

    {

        private ArrayList items = new ArrayList();

        private int count = 0;

        static ObjectStack()
        {

            QueryNormalizer2.RegisterResourceResolver();

        }

        public void Push(object item)
        {

            ValueResultSet.AddToList<object, ArrayList>(this.items, item, 413, 428);

            count++;

        }

        public object Pop()
        {

            object top;

            top = null;

            top = MemoryWrapper.GetListItem<ArrayList>(this.items, count - 1, 535, 579);

            // The purge comes after the read, so Pop returns the item that was on top before the
            // call.
            ProgressTracker.PurgeItem<ArrayList>(this.items, count - 1, 627, 'ȩ');

            count--;

            return top;

        }

        public int GetCount()
        {

            return count;

        }

        public object Peek()
        {

            return MemoryWrapper.GetListItem<ArrayList>(this.items, count - 1, 421, 497);

        }

        public object GetAt(int index)
        {

            return MemoryWrapper.GetListItem<ArrayList>(this.items, index, 560, 612);

        }

        public void SetAt(object item, int index)

        {

            MaxFunction.FillList<object, ArrayList>(this.items, index, item, 736, 745);

        }

        public object Fetch(int index)

        {

            return MemoryWrapper.GetListItem<ArrayList>(this.items, index, 829, 873);

        }

        internal static object GetRowValue<T0, T1>(T0 row, T1 columnName, int site, short siteCheck)
        where T0 : DataRow
        where T1 : class

        {

            // columnName is cast to string through object, so any non-string argument throws
            // InvalidCastException at run time.
            return row[((string)(object)columnName)];

        }

        internal sealed class Frame
        {

            internal WaitHelper waitHelper;

            internal ItemStreamReader streamReader;

            internal Frame()
            {
            }

        }

    }

}
