/*
 * Pairs a source column with a target column and an integer bit mask that HasFlag tests.
 */
using System;
using System.Windows.Forms;
using EvdeFen.Sql;

namespace DataAccess
{
    internal sealed class ColumnPair
    {
        public ColumnInfo SourceColumn;

        public ColumnInfo TargetColumn;

        public int Flags;

        public ColumnPair(ColumnInfo sourceColumn, ColumnInfo targetColumn, int flags)
        {
            this.SourceColumn = sourceColumn;
            this.TargetColumn = targetColumn;
            this.Flags = flags;
        }

        public bool HasFlag(int i)
        {
            bool result;
            // True when any bit of i is also set in Flags, e.g. Flags 5 and i 6 give 4.
            result = (this.Flags & i) > 0;
            return result;
        }

    }
}
