/*
 * Averages an array of attribute values: each element is parsed as a double, unparseable ones
 * count as 0.0, and the sum is divided by the element count. Example: "2", "x", "7" gives 9 / 3 =
 * 3.
 */
using System;

namespace App.Messaging
{
    internal class ArrayAverageAttribute : ElementFormatterBase
    {
        public string Describe()
        {
            return "<mirorel:info title='[rss:attr | arrayaverage()]' desc='Returns the average of the attribute array elements.'><ns prefix=String         name=http://www.vendor.example/formatters/string /><output desc='A double value.'/></mirorel:info>";
        }

        public string GetValue(string[] values, string[] args)
        {
            double sum = 0.0;
            for (int i = 0; i < values.Length; i++)
            {
                sum += StringUtil.ParseDouble(values[i], 0.0);
            }
            // An empty array divides 0.0 by 0, which in double arithmetic is NaN; that value is
            // what reaches FormatDouble.
            return StringUtil.FormatDouble(sum / (double)values.Length);
        }
    }
}
