/*
 * Gathers values without storing them: SetValue appends each one to Items, and UpdateMedian passes
 * Items and count to MedianFinder, empties the list and stores the median's own value as this
 * value.
 */
using System;
using execmodel;
using MelmeTro.core;
using System.Text.RegularExpressions;

namespace DataAccess
{
    internal sealed class MedianAccumulator : CountedValue
    {
        static MedianAccumulator()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }
        
        public MedianAccumulator() : base(null)
        {
            Items = new MelmeTro.core.j2cs.JavaArrayList<IValue>();
        }
        
        public void UpdateMedian(int count)
        {
            object median = new MedianFinder().GetMedian(Items, count);
            // Clearing first lets the next batch start empty; calling base.SetValue skips the
            // override, which would only append the median as one more item.
            Items.Clear();
            base.SetValue((median as IValue).GetValue());
        }
        
        public override bool GetIsNull()
        {
            bool result;
            // Null here means no items are pending, whatever value is stored.
            result = Items.Size() == 0;
            return result;
        }
        
        public override void SetValue(object value)
        {
            Items.Add((IValue)value);
        }
        
        internal static string ReplaceMatches<T0, T1, T2>(T2 pattern, T0 input, T1 replacement, int state, short seed) where T0 : class where T1 : class where T2 : Regex
        {
            return pattern.Replace((string)(object)input, (string)(object)replacement) as string;
        }
    }
}
