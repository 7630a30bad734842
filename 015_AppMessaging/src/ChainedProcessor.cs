/*
 * Wraps an inner result set and hands builder input to a subclass hook. Dispatch skips a null
 * builder, passes any other to ProcessItems and rethrows whatever that throws; GetInner returns
 * the set given to the constructor.
 */
using EvdeFen.Sql;

namespace App.Messaging
{
    internal abstract class ChainedProcessor<T> : ResultSet<T>
    {
        private ResultSet<T> inner;

        public ChainedProcessor(ResultSet<T> innerSet) : base()
        {
            inner = innerSet;
        }

        public void Dispatch<TInput>(IResultBuilder<TInput, T> items)
        {
            try
            {
                if (items != null)
                {
                    ProcessItems<TInput>(items);
                }
            }
            catch (System.Exception)
            {
                throw;
            }
        }

        public ResultSet<T> GetInner()
        {
            return inner;
        }

        protected abstract void ProcessItems<TInput>(IResultBuilder<TInput, T> items);
    }
}
