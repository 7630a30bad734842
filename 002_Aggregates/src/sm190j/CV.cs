/*
 * Compares XTM items by their "ColumnName" value and returns that value as the item's key. An Ie
 * thrown while reading values is swallowed, so the comparison gives 0 and the key is an empty
 * string.
 */
using System;

namespace sm190j
{
    class CV : oI<XTM>
    {
        public override int JS(XTM left, XTM right)
        {
            // A null on either side counts as equal to the other item.
            if (null == left || null == right)
            {
                return 0;
            }

            string[] keys = { "ColumnName" };

            int result = 0;
            try
            {

                for (int i = 0; i < keys.Length; i++)
                {
                    string leftValue = left.Vp(keys[i]);
                    string rightValue = right.Vp(keys[i]);
                    result = leftValue.CompareTo(rightValue);
                    // Stop at the first key that differs, so later keys only break ties.
                    if (0 != result) break;
                }
            }
            catch (Ie)
            {
            }
            return result;
        }

        protected internal override string aF(XTM item)
        {
            try
            {
                return item.Vp("ColumnName");
            }
            catch (Ie)
            {
            }
            return "";
        }
    }
}
