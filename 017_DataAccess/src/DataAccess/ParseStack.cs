/*
 * Keeps a growable stack of strings, each paired with an int that is set to 0 when pushed and can
 * later be overwritten or incremented. Callers read or change the top pair, or read any pair by
 * index counted from the bottom. A separate row-id marker is stored alongside but is not tied to
 * the stack contents. Both arrays grow together by doubling, so their indexes stay aligned, and
 * the capacity is kept in the Value field of a ParseState member instead of being read from an
 * array length.
 */
using System;

namespace DataAccess
{
    internal sealed class ParseStack
    {
        string[] m_sqlValueStrings;
        int[] m_intPrecisionsSizes;
        int iTopIndex;
        int m_intCurrentRowId;
        NetworkUtilities.ParseState m_prpflsFieldOperationPropertyFlags;

        public ParseStack()
        {
            m_sqlValueStrings = new string[16];
            m_intPrecisionsSizes = new int[16];
            int iInitialCapacity = 16;
            // This must equal the length of both arrays, because Push compares the top index
            // against it to decide when to grow.
            m_prpflsFieldOperationPropertyFlags.Value = iInitialCapacity;
            iTopIndex = 0;
            m_intCurrentRowId = 0;
        }


        public void Push(string sqlValueString)
        {
            if (iTopIndex == m_prpflsFieldOperationPropertyFlags.Value)
            {
                // Doubles the capacity, for example from 16 to 32 when the seventeenth string is
                // pushed.
                int iNewCapacity = m_prpflsFieldOperationPropertyFlags.Value * 2;
                m_prpflsFieldOperationPropertyFlags.Value = iNewCapacity;

                string[] newSqlValueStrings = new string[m_prpflsFieldOperationPropertyFlags.Value];
                // Only the first iTopIndex slots hold live entries, so only those are copied.
                Array.Copy(m_sqlValueStrings, 0, newSqlValueStrings, 0, iTopIndex);

                int[] newIntPrecisionsSizes = new int[m_prpflsFieldOperationPropertyFlags.Value];
                Array.Copy(m_intPrecisionsSizes, 0, newIntPrecisionsSizes, 0, iTopIndex);

                m_sqlValueStrings = newSqlValueStrings;
                m_intPrecisionsSizes = newIntPrecisionsSizes;
            }

            m_sqlValueStrings[iTopIndex] = sqlValueString;
            // The paired int starts at zero, so IncrementTop counts up from 0 for each new entry.
            m_intPrecisionsSizes[iTopIndex] = 0;
            iTopIndex++;
        }


        public void Pop()
        {
            // Only moves the top index down; the old string stays in its slot until a later Push
            // overwrites it.
            iTopIndex--;
        }

        public void SetMarker(int currentRowId)
        {
            m_intCurrentRowId = currentRowId;
        }

        public int GetMarker()
        {
            int local_intCurrentRowId = m_intCurrentRowId;
            return local_intCurrentRowId;
        }


        public string PeekString()
        {
            // The top entry sits at iTopIndex - 1, so the depth must be at least 1.
            string sqlValueString = (string)m_sqlValueStrings[iTopIndex - 1];
            return sqlValueString;
        }

        public string GetString(int index)
        {
            string sqlValueString = (string)m_sqlValueStrings[index];
            return sqlValueString;
        }

        public void SetTopInt(int intPrecisionsSize)
        {
            m_intPrecisionsSizes[iTopIndex - 1] = intPrecisionsSize;
        }


        public int GetInt(int index)
        {
            int intPrecisionsSize = m_intPrecisionsSizes[index];
            int local_iPrecisionsSize = intPrecisionsSize;
            return local_iPrecisionsSize;
        }


        public void IncrementTop()
        {
            int[] intPrecisionsSizes = m_intPrecisionsSizes;
            int index = iTopIndex;
            int increment = 1;
            // Raises the top entry's int in place; after one Push and three calls,
            // GetInt(GetDepth() - 1) returns 3.
            intPrecisionsSizes[index - increment]++;
        }

        public int GetDepth()
        {
            int local_iTopIndex = iTopIndex;
            return local_iTopIndex;
        }

    }
}
