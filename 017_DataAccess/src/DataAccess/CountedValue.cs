using MelmeTro.core;
using execmodel;

namespace DataAccess
{
    /// <summary>
    /// Counter kept in the inherited field Counter; it starts at zero on construction and grows by one
    /// per Increment call.
    /// </summary>
    internal class CountedValue : execmodel.Value
    {
        internal IValue Wrapped;
        
        internal MelmeTro.core.j2cs.JavaArrayList<IValue> Items;
        
        static CountedValue()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }
        
        public CountedValue(object a) : base(a, -99)
        {
            // Reset so ReadCounter returns 0 before any Increment.
            Counter = 0L;
        }
        
        public void Increment()
        {
            Counter = Counter + 1;
        }
        
        public long ReadCounter()
        {
            long result;
            result = Counter;
            return result;
        }
    }
}
