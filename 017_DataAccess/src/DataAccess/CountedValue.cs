/*
 * Extends execmodel.Value with a long counter that each instance starts at zero and ReadCounter
 * returns, plus Wrapped and Items slots that subclasses fill.
 */
using MelmeTro.core;
using execmodel;

namespace DataAccess
{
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
            Ⴐ = 0L;
        }
        
        /// <summary>
        /// Each call adds one; nothing resets the count afterwards.
        /// </summary>
        public void Increment()
        {
            Ⴐ = Ⴐ + 1;
        }
        
        public long ReadCounter()
        {
            long result;
            result = Ⴐ;
            return result;
        }
    }
}
