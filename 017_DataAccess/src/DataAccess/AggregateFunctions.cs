/*
 * Defines SQL-style aggregate functions on top of DummyAggregate, each giving the base its
 * function name and, for Count and CountBig, a fixed extra value. Avg and Sum override OnPrepare
 * to build the result's metadata from the first argument. If that argument is bound to a
 * ColumnInfo, they map its data type code and return a FunctionArgument whose MetaInfo carries
 * that type and the column's size; otherwise they return null. Median and Stdev inherit Avg's
 * preparation.
 */
using System;
using System.Collections.Generic;

using EvdeFen.Sql;
using EvdeFen.Functions;
using MelmeTro.core;

namespace DataAccess
{
    #region Avg
    internal class   AvgAggregate : DummyAggregate
    {
        public AvgAggregate() : base(DummyAggregate.Avg) { }
        /// <summary>
        /// Lets subclasses such as MedianAggregate and StdevAggregate reuse this OnPrepare under
        /// their own names.
        /// </summary>
        protected AvgAggregate(string name) : base(name) { }

        /// <summary>
        /// Needs at least one argument, since args[0] is read without a length check; returns null
        /// when that argument is not bound to a column.
        /// </summary>
        protected override IFunctionArg OnPrepare(IFunctionArg[] args)
        {
            IExtraInfo binding = args[0].GetDynamicBinding();
            bool isColumn = binding as ColumnInfo!=null;

            if (!isColumn)
                return null;

            int type = (binding as ColumnInfo).GetDataType();
            // Type code 7 passes through unchanged and every other code becomes 8, so a column of
            // type 2 yields a result of type 8.
            switch( type )
            {
                case 7:
                    break;

                default:
                    type = 8;
                    break;
            }
            // The function name fills two metadata slots, and the column size is copied from the
            // source column.
            return new App.Messaging.FunctionArgument(new MetaInfo(-1, ResponseParser.Encode(3, 333513041, '\u0091'), ResponseParser.Encode(0, 333513042, '\u00C6'), ResponseParser.Encode(6, 333513044, '\u000B'), ResponseParser.Encode(5, 333513047, '\u009E'), GetName(), GetName(), type, 0, (binding as ColumnInfo).GetColumnSize(), 0, 0, false, false, false, true, true, false, false, null, null, null), null);
        }
    }
    #endregion

    #region Count
    internal sealed class   CountAggregate : DummyAggregate
    {
        /// <summary>
        /// Unlike Avg and Sum, these pass a fixed second value to the base and do not override
        /// OnPrepare here.
        /// </summary>
        public CountAggregate() : base(DummyAggregate.Count, 11) { }
    }
    #endregion

    #region CountBig
    internal sealed class   CountBigAggregate : DummyAggregate
    {
        public CountBigAggregate() : base(DummyAggregate.CountBig, 12) { }
    }
    #endregion

    #region Median
    internal sealed class   MedianAggregate : AvgAggregate
    {
        public MedianAggregate() : base(DummyAggregate.Median) { }
    }
    #endregion

    #region Stdev
    internal sealed class   StdevAggregate : AvgAggregate
    {
        public StdevAggregate() : base(DummyAggregate.Stdev) { }

        internal sealed class QueryState
        {
            internal List<object[]> Rows;
            internal string[] ColumnNames;
            internal string[] ColumnAliases;
            internal Dictionary<string, object> Parameters;
            internal Dictionary<string, object> Values;
            internal int RowCount;
            internal string[] Keys;

            /// <summary>
            /// Sets nothing, so every field starts as null or zero until a caller fills it.
            /// </summary>
            internal QueryState()
            {
            }
        }
    }
    #endregion

    #region Sum
    internal sealed class   SumAggregate : DummyAggregate
    {
        public SumAggregate() : base(DummyAggregate.Sum) { }

        protected override IFunctionArg OnPrepare(IFunctionArg[] args)
        {
            IExtraInfo binding = args[0].GetDynamicBinding();
            bool isColumn = binding as ColumnInfo!=null;

            if (!isColumn)
                return null;

            int type = (binding as ColumnInfo).GetDataType();
            // Code 2 maps to 11, codes 10 and 11 map to 12, and any other code, such as 7, is
            // kept.
            switch( type )
            {
                case 2:
                    type = 11;
                    break;

                case 10:
                case 11:
                    type = 12;
                    break;
            }
            return new App.Messaging.FunctionArgument(new MetaInfo(-1, ResponseParser.Encode(6, 333513044, '\u0092'), ResponseParser.Encode(8, 333513050, '9'), ResponseParser.Encode(7, 333513045, 'a'), ResponseParser.Encode(8, 333513050, '\u0080'), GetName(), GetName(), type, 0, (binding as ColumnInfo).GetColumnSize(), 0, 0, false, false, false, true, true, false, false, null, null, null), null);
        }

        /// <summary>
        /// Rolls back only when code XOR key equals 65. For example, code 1 and key 64 give 65, and
        /// (65 - 65) ^ 0 is 0, so Rollback runs; any other pair leaves the transaction untouched.
        /// </summary>
        internal static void RollbackOnFailure<T>(T transaction, short code, int key) where T : System.Data.Common.DbTransaction
        {
            int attempt = 0;
            if ((((code ^ key) - 65) ^ attempt) == 0)
                transaction.Rollback();
            attempt++;
        }
    }
    #endregion
}
