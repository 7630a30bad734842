/*
 * Orders NRZ rows by their "ColumnName" value and supplies that value as a row's text, treating a
 * tZ thrown while reading it as a tie or an empty name.
 */
namespace sm190w {
    using System;

    internal class RN : ui<NRZ> {
        public override int NM(NRZ left, NRZ right) {
            string[] keys;
            int result, index;
            string leftValue, rightValue;
            int comparison;
            // If either row is null, the rows compare as equal (0) rather than throwing.
            bool isNull = (left == null) || (right == null);
            if (!(isNull)) {
                string[] keyList = new string[1];
                keyList[0] = "ColumnName";
                keys = keyList;
                result = 0;
                try {
                    for (index = 0; index < keys.Length; index++) {
                        leftValue = left.GL(keys[index]);
                        rightValue = right.GL(keys[index]);
                        // This is a culture-sensitive string comparison, and the first key that
                        // differs decides the order.
                        result = leftValue.CompareTo(rightValue);
                        if (result != 0) {
                            break;
                        }
                    }
                } catch (tZ) {
                }
                // If GL throws tZ, result keeps its last value, which is 0 when the first key
                // fails.
                comparison = result;
            } else {
                comparison = 0;
            }
            return comparison;
        }

        protected internal override string su(NRZ row) {
            string name;
            try {
                name = row.GL("ColumnName");
            } catch (tZ) {
                name = "";
            }
            return name;
        }
    }
}
