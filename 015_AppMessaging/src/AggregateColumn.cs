/*
 * Computes one SQL aggregate over a stream of rows. SetChildren records the single argument and
 * turns a '*' argument into a constant one, Resolve picks a nested state object from the function
 * name, and Prepare binds that state to a cell of the evaluation context. FetchRow then folds each
 * row's argument value into that cell, and GetRowValue reads the cell back through the state's
 * final transform. The cell is a CountingValue that holds both a running value and a row count,
 * and the average, variance and deviation states divide by that count. The calls must come in the
 * order Resolve, Prepare, then rows, because the state field stays null until Resolve runs.
 */
using System;
using EvdeFen.Sql;

namespace App.Messaging
{
    /// <summary>
    /// Only the right-hand child is ever used as the aggregate's argument, so each instance
    /// aggregates exactly one expression.
    /// </summary>
    internal sealed class AggregateColumn : FormulaColumnBase, ColumnFlagNode, ExpressionBase, ExpressionNode, IColumnMeta, IValue
    {
        /// <summary>
        /// Chosen by Resolve from the function name and shared by every cell this column is
        /// prepared against; it is null before Resolve.
        /// </summary>
        private AggregateState state;
        private SqlFormulaColumn formulaColumn;
        
        /// <summary>
        /// The single aggregated expression; for a '*' argument it is a literal-one column rather
        /// than the original '*' node.
        /// </summary>
        private ExpressionBase argument;
        private int resultIndex;
        private int ordinal;

        /// <summary>
        /// Cached by GetColumnInfo2 after the first call, so the derived type reflects whatever
        /// state existed at that moment.
        /// </summary>
        private ColumnInfo columnInfo;
        /// <summary>
        /// Set by SetChildren when the argument was '*'; it makes FetchRow feed a constant one, and
        /// it makes Resolve reject every function except the two count variants.
        /// </summary>
        private bool isCountStar;
        /// <summary>
        /// Last context passed to Prepare, exposed through GetRowSource.
        /// </summary>
        private IEvaluationContext rowSource;

        /// <summary>
        /// Registers the source formula column as a reference, so ReferencesExpression returns true
        /// for that same object.
        /// </summary>
        public AggregateColumn(SqlFormulaColumn sqlFormulaColumn, ExpressionNode parent) : base(sqlFormulaColumn.GetColumnName(), parent)
        {
            formulaColumn = sqlFormulaColumn;
            Accept(sqlFormulaColumn);
        }

        /// <summary>
        /// Points the state at cell index of the context, reusing the cell if the context already
        /// has one there and creating a fresh one otherwise; skipCounting only affects the count
        /// states. It throws if Resolve has not yet set the state.
        /// </summary>
        public void Prepare(IEvaluationContext context, int index, bool skipCounting)
        {
            state.Initialize(context, index, skipCounting);
            rowSource = context;
        }

        public override void Resolve(QueryContext2 context)
        {
            // The argument must already have been set through SetChildren, and it is resolved
            // before any state reads its column info.
            Guard.Assert(argument != null);
            ((ExpressionNode) argument).Resolve(context);
            // The two count names are tested before the '*' check, which is why COUNT(*) and its
            // long variant are accepted while SUM(*), for example, throws below.
            if (IdentifierComparison.EqualsIgnoreCase(GetName2(), AggregateFunctionNames.CountName))
            {
                state = new CountState();
                return;
            }
            if (IdentifierComparison.EqualsIgnoreCase(GetName2(), AggregateFunctionNames.CountBigName))
            {
                state = new LongCountState();
                return;
            }
            if (isCountStar)
            {
                throw new Exception("Aggregate function " + GetName2().ToUpper() + " cannot contain '*' argument");
            }
            if (IdentifierComparison.EqualsIgnoreCase(GetName2(), AggregateFunctionNames.AverageName))
            {
                // Each remaining state receives the argument's column info, and its data type
                // later decides the result type in GetColumnInfo2.
                state = new AverageState(((ExpressionNode) argument).GetColumnInfo(-1, 0));
                return;
            }
            if (IdentifierComparison.EqualsIgnoreCase(GetName2(), AggregateFunctionNames.VarName))
            {
                state = new SampleVariance(((ExpressionNode) argument).GetColumnInfo(-1, 0));
                return;
            }
            if (IdentifierComparison.EqualsIgnoreCase(GetName2(), AggregateFunctionNames.VarPName))
            {
                state = new RunningVariance(((ExpressionNode) argument).GetColumnInfo(-1, 0));
                return;
            }
            if (IdentifierComparison.EqualsIgnoreCase(GetName2(), AggregateFunctionNames.StdevName))
            {
                state = new SampleStdDev(((ExpressionNode) argument).GetColumnInfo(-1, 0));
                return;
            }
            if (IdentifierComparison.EqualsIgnoreCase(GetName2(), AggregateFunctionNames.StdevPName))
            {
                state = new PopulationStdDev(((ExpressionNode) argument).GetColumnInfo(-1, 0));
                return;
            }
            if (IdentifierComparison.EqualsIgnoreCase(GetName2(), AggregateFunctionNames.MinName))
            {
                state = new MinState(((ExpressionNode) argument).GetColumnInfo(-1, 0));
                return;
            }
            if (IdentifierComparison.EqualsIgnoreCase(GetName2(), AggregateFunctionNames.MaxName))
            {
                state = new MaxState(((ExpressionNode) argument).GetColumnInfo(-1, 0));
                return;
            }
            if (IdentifierComparison.EqualsIgnoreCase(GetName2(), AggregateFunctionNames.SumName))
            {
                state = new SumState(((ExpressionNode) argument).GetColumnInfo(-1, 0));
                return;
            }
            if (IdentifierComparison.EqualsIgnoreCase(GetName2(), AggregateFunctionNames.MedianName))
            {
                // The median name is served by NumericAverageState, which collects values into a
                // list-style cell instead of summing them.
                state = new NumericAverageState(((ExpressionNode) argument).GetColumnInfo(-1, 0));
                return;
            }
            // Any unmatched name falls through to a state whose Apply leaves the cell unchanged.
            state = new PassThroughState(((ExpressionNode) argument).GetColumnInfo(-1, 0));
        }

        /// <summary>
        /// Produces the running aggregate after adding this row. Null argument values are skipped
        /// inside Accumulate, so COUNT(x) counts only non-null rows, while COUNT(*) receives a
        /// constant one for each row and counts them all.
        /// </summary>
        protected override IValue FetchRow(IEvaluationContext context)
        {
            IValue value;
            if (!isCountStar)
            {
                value = argument.GetValueForRow(context);
            }
            else
            {
                IValue one = ScalarValue.One;
                value = one;
            }
            IValue input = value;
            return state.Accumulate(input);
        }

        /// <summary>
        /// Reads the cell at the index stored by Prepare from the given context and applies the
        /// state's Transform, for example the division that turns a sum into an average.
        /// </summary>
        public override IValue GetRowValue(IEvaluationContext context)
        {
            return state.Fetch(context);
        }

        /// <summary>
        /// The left child is ignored. Once the column is marked as count-star, later calls change
        /// nothing, so the literal-one argument cannot be replaced.
        /// </summary>
        public override void SetChildren(ExpressionBase left, ExpressionBase right)
        {
            if (isCountStar)
            {
                return;
            }
            // A '*' argument is recognized only as a column node whose name equals "*" when
            // compared case-insensitively.
            if (right != null && right is ColumnNode && IdentifierComparison.EqualsIgnoreCase(((ColumnNode)right).GetColumnName(), "*"))
            {
                isCountStar = true;
                right = new ExpressionColumn(new SqlValueExpression(SqlValueType.NUMBER, "1"), this, GetName2());
            }
            argument = right;
        }

        /// <summary>
        /// Returns a one-element list holding the argument, or null before one is set;
        /// SameExpression compares these lists.
        /// </summary>
        public override ItemList<ExpressionBase> GetChildren()
        {
            if (argument == null)
            {
                return null;
            }
            return new ItemList<ExpressionBase>() { argument };
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override bool HasExpression()
        {
            return argument != null && argument.HasExpression();
        }

        public override bool IsCorrelated()
        {
            return false;
        }

        /// <summary>
        /// Overrides the parent-based check in the base class and always reports true.
        /// </summary>
        public override bool IsWindowed()
        {
            return true;
        }

        /// <summary>
        /// Takes the alias from the argument, so it needs SetChildren to have run first.
        /// </summary>
        public override String GetTableAlias()
        {
            return ((ExpressionNode) argument).GetTableAlias();
        }

        public bool IsSumState()
        {
            return state != null && state is AverageState;
        }

        public bool IsCountStar()
        {
            return IdentifierComparison.EqualsIgnoreCase(GetName2(), "COUNT");
        }

        /// <summary>
        /// Uses the explicit alias of the source formula column when it is non-empty, and otherwise
        /// a name generated from that column.
        /// </summary>
        public override String GetColumnAlias()
        {
            String alias = formulaColumn.GetAlias();
            if (!IdentifierComparison.IsNullOrEmptyName(alias))
            {
                return alias;
            }
            return ProviderHelper.BuildFormulaColumnName(formulaColumn);
        }

        public override int GetResultIndex()
        {
            return resultIndex;
        }

        public override void SetResultIndex(int index)
        {
            resultIndex = index;
        }

        public override int GetOrdinal()
        {
            return ordinal;
        }

        public override void SetOrdinal(int newOrdinal)
        {
            ordinal = newOrdinal;
        }

        public override ExpressionNode[] GetPath()
        {
            return new ExpressionNode[] { this };
        }

        /// <summary>
        /// Builds the metadata once from the state's data type, with the default size and scale for
        /// that type and the maximum precision for that type and scale. Because it reads the state,
        /// it must run after Resolve.
        /// </summary>
        protected override ColumnInfo GetColumnInfo2(int index, int flags)
        {
            if (columnInfo != null)
            {
                return columnInfo;
            }
            int dataType = state.GetDataType();
            int size = SchemaSupport.GetDefaultSize(dataType);
            int scale = SchemaSupport.GetDefaultScale(dataType);
            int precision = SchemaSupport.GetMaxPrecision(dataType, scale);
            columnInfo = new MetaInfo(index, "", "", "", "", GetName2(), GetColumnAlias(), dataType, 0, size, precision, scale, false, false, false, true, true, false, false, null, null, null);
            return columnInfo;
        }

        public bool IsPseudoColumn()
        {
            return false;
        }

        public bool IsLeaf()
        {
            return false;
        }

        public IEvaluationContext GetRowSource()
        {
            return rowSource;
        }

        /// <summary>
        /// Base for every aggregate: it keeps the column info of the argument, the cell currently
        /// being accumulated and that cell's index in the context. Subclasses supply Apply for each
        /// row and may override Transform for the final read.
        /// </summary>
        private abstract class AggregateState
        {
            /// <summary>
            /// Null for the count states, which pass null to this constructor.
            /// </summary>
            private ColumnInfo columnInfo;
            private CountingValue current;
            private int index;

            public abstract IValue Apply(CountingValue state, IValue value);

            protected AggregateState(ColumnInfo columnInfo)
            {
                this.columnInfo = columnInfo;
            }

            public virtual IValue Transform(CountingValue state)
            {
                return state;
            }

            /// <summary>
            /// Reuses the context's existing cell when index is within its Count, so accumulation
            /// continues across calls; otherwise it starts a cell whose value is null.
            /// </summary>
            public virtual CountingValue SelectCell(IEvaluationContext context, int index, bool skipCounting)
            {
                if (context.Count > index)
                {
                    return (CountingValue) context.Get(index);
                }
                return new CountingValue(null);
            }

            /// <summary>
            /// A null value, or a value that reports null, returns the cell untouched, so nulls
            /// never reach Apply and never raise the row count.
            /// </summary>
            public IValue Accumulate(IValue value)
            {
                if (value == null || value.IsNull())
                {
                    return current;
                }
                return Apply(current, value);
            }

            /// <summary>
            /// Reads the cell from the context passed in at this point, using the index recorded by
            /// Initialize, rather than the current field.
            /// </summary>
            public IValue Fetch(IEvaluationContext context)
            {
                CountingValue state = (CountingValue) context.Get(index);
                return Transform(state);
            }

            /// <summary>
            /// Returns -99 when there is no argument column info.
            /// </summary>
            public virtual int GetDataType()
            {
                if (columnInfo != null)
                {
                    return columnInfo.GetDataType();
                }
                return -99;
            }

            /// <summary>
            /// The index must be stored here because Fetch looks the cell up again by index later.
            /// </summary>
            public void Initialize(IEvaluationContext context, int cellIndex, bool skipCounting)
            {
                index = cellIndex;
                current = SelectCell(context, cellIndex, skipCounting);
            }
        }

        private sealed class PassThroughState : AggregateState
        {
            public PassThroughState(ColumnInfo columnInfo) : base(columnInfo)
            {
            }

            public override IValue Apply(CountingValue state, IValue value)
            {
                return state;
            }
        }

        /// <summary>
        /// Sums values and increments the cell's count once per non-null value; AverageState relies
        /// on that count as its divisor.
        /// </summary>
        private class SumState : AggregateState
        {
            public SumState(ColumnInfo columnInfo) : base(columnInfo)
            {
            }

            public override IValue Apply(CountingValue state, IValue value)
            {
                // The first value is stored directly, with int and short raw values widened to
                // long and byte raw values widened to int; every later value is combined with
                // DataValue.Add.
                if (state.IsNull())
                {
                    Object raw = value.GetRawValue();
                    if (value.GetTypeCode() == DataValue.DataType2.IntegerKind.GetOrdinal())
                    {
                        raw = System.Convert.ToInt64((int)raw);
                    }
                    else if (value.GetTypeCode() == DataValue.DataType2.ShortKind.GetOrdinal())
                    {
                        raw = (long)(short) raw;
                    }
                    else if (value.GetTypeCode() == DataValue.DataType2.ByteKind.GetOrdinal())
                    {
                        raw = (int) (byte) raw;
                    }
                    state.Replace(raw);
                }
                else
                {
                    state.Replace(DataValue.Add(state, value).GetRawValue());
                }
                state.Increment();
                return state;
            }

            /// <summary>
            /// Widens the reported type: 2 maps to 11, both 10 and 11 map to 12, and any other code
            /// is returned unchanged.
            /// </summary>
            public override int GetDataType()
            {
                int dataType = base.GetDataType();
                if (dataType != 2)
                {
                    if (dataType != 10 && dataType != 11)
                    {
                        return dataType;
                    }
                    return 12;
                }
                return 11;
            }
        }

        /// <summary>
        /// Reuses SumState accumulation and divides at read time: for 2, 4 and 6 the cell holds 12
        /// with a count of 3, and Transform replaces it with 12 / 3 = 4.
        /// </summary>
        private class AverageState : SumState
        {
            /// <summary>
            /// -99 marks the type as not yet computed, and the first result is kept for later
            /// calls.
            /// </summary>
            private int cachedType = -99;

            public AverageState(ColumnInfo columnInfo) : base(columnInfo)
            {
            }

            /// <summary>
            /// The divisor; subclasses override it, for example to use count minus one.
            /// </summary>
            protected virtual long GetValue(CountingValue state)
            {
                return state.GetCount();
            }

            protected virtual Object ToResult(IValue value)
            {
                return value.GetRawValue();
            }

            /// <summary>
            /// A cell that never received a non-null value stays null instead of being divided.
            /// </summary>
            public override IValue Transform(CountingValue state)
            {
                if (state == null || state.IsNull())
                {
                    return state;
                }
                IValue quotient = DataValue.Divide(state, GetValue(state));
                state.Replace(ToResult(quotient));
                return state;
            }

            /// <summary>
            /// Only a base type of 7 is kept; every other type, including the widened sum types, is
            /// reported as 8.
            /// </summary>
            public override int GetDataType()
            {
                if (cachedType != -99)
                {
                    return cachedType;
                }
                int dataType = base.GetDataType();
                if (dataType == 7)
                {
                    cachedType = 7;
                }
                else
                {
                    cachedType = 8;
                }
                return cachedType;
            }
        }

        private sealed class NumericAverageState : AverageState
        {
            /// <summary>
            /// Both flags belong to the state object and not to a cell, so the numeric check made
            /// on the first value applies to every cell this state accumulates.
            /// </summary>
            private bool isNumeric;
            private bool firstValue = true;

            public NumericAverageState(ColumnInfo columnInfo) : base(columnInfo)
            {
            }

            /// <summary>
            /// A new cell is a ValueListAggregate rather than a plain CountingValue, and Transform
            /// casts back to that type.
            /// </summary>
            public override CountingValue SelectCell(IEvaluationContext context, int index, bool skipCounting)
            {
                if (context.Count > index)
                {
                    return (CountingValue) context.Get(index);
                }
                return new ValueListAggregate();
            }

            /// <summary>
            /// Only the type of the first non-null value decides whether values are kept: if it is
            /// decimal, double, float, integer, long, byte or short, each value is passed to
            /// Replace, and otherwise values are ignored.
            /// </summary>
            public override IValue Apply(CountingValue state, IValue value)
            {
                if (firstValue && !value.IsNull())
                {
                    int typeCode = value.GetTypeCode();
                    isNumeric = typeCode == DataValue.DataType2.DecimalKind.GetOrdinal() || typeCode == DataValue.DataType2.DoubleKind.GetOrdinal() || typeCode == DataValue.DataType2.FloatKind.GetOrdinal() || typeCode == DataValue.DataType2.IntegerKind.GetOrdinal() || typeCode == DataValue.DataType2.LongKind.GetOrdinal() || typeCode == DataValue.DataType2.ByteKind.GetOrdinal() || typeCode == DataValue.DataType2.ShortKind.GetOrdinal();
                    firstValue = false;
                }
                if (isNumeric)
                {
                    state.Replace(value);
                }
                return state;
            }

            /// <summary>
            /// Passes the resolved data type to FlushAggregate on the collected cell; a null cell
            /// is returned as it is.
            /// </summary>
            public override IValue Transform(CountingValue state)
            {
                if (state == null || state.IsNull())
                {
                    return state;
                }
                ((ValueListAggregate) state).FlushAggregate(GetDataType());
                return state;
            }
        }

        /// <summary>
        /// Keeps a running mean in the chained inner value and a running sum of squared deviations
        /// in the cell, which AverageState later divides by the count. For example, with a mean of
        /// 2 after one value, adding 4 gives a count of 2, delta 2, new mean 2 + 2 / 2 = 3, new
        /// delta 1, and adds 2 * 1 = 2 to the sum.
        /// </summary>
        private class RunningVariance : AverageState
        {
            public RunningVariance(ColumnInfo columnInfo) : base(columnInfo)
            {
            }

            public override CountingValue SelectCell(IEvaluationContext context, int index, bool skipCounting)
            {
                if (context.Count > index)
                {
                    return (CountingValue) context.Get(index);
                }
                return new ChainedValue(null);
            }

            public override IValue Apply(CountingValue state, IValue value)
            {
                ChainedValue chained = (ChainedValue) state;
                // The count is read before this value's Increment, so adding one here gives the
                // count that includes the current value.
                long count = chained.GetCount();
                count++;
                IValue mean = chained.GetInnerValue();
                IValue delta = DataValue.Subtract(value, mean);
                mean = DataValue.Add(mean, DataValue.Divide(delta, count));
                chained.SetInnerValue(mean);
                IValue newDelta = DataValue.Subtract(value, mean);
                Object deltaRaw = delta.GetRawValue();
                Object newDeltaRaw = newDelta.GetRawValue();
                // Both deltas are cast to decimal, so their raw values must be decimals.
                IValue product = new RankedValue((object) ((decimal) deltaRaw * (decimal) newDeltaRaw));
                if (state.IsNull())
                {
                    state.Replace(product.GetRawValue());
                }
                else
                {
                    state.Replace(DataValue.Add(state, product).GetRawValue());
                }
                state.Increment();
                return state;
            }

            /// <summary>
            /// After the division, and the square root in the deviation subclasses, a result of
            /// type 8 is converted from decimal to double.
            /// </summary>
            public override IValue Transform(CountingValue state)
            {
                base.Transform(state);
                if (GetDataType() == 8 && !state.IsNull())
                {
                    state.Replace(System.Convert.ToDouble((decimal) state.GetRawValue()));
                }
                return state;
            }

            protected override Object ToResult(IValue value)
            {
                return value.GetRawValue();
            }
        }

        private class SampleVariance : RunningVariance
        {
            public SampleVariance(ColumnInfo columnInfo) : base(columnInfo)
            {
            }

            /// <summary>
            /// Divides by n - 1 instead of n; with squared deviations summing to 2 over two values,
            /// the sample variance is 2 and the population variance is 1.
            /// </summary>
            protected override long GetValue(CountingValue state)
            {
                return state.GetCount() - 1;
            }
        }

        private sealed class SampleStdDev : SampleVariance
        {
            public SampleStdDev(ColumnInfo columnInfo) : base(columnInfo)
            {
            }

            /// <summary>
            /// Takes the square root through double, so the result carries double precision even
            /// though it is returned as a decimal.
            /// </summary>
            protected override Object ToResult(IValue value)
            {
                if (value.IsNull())
                {
                    return null;
                }
                return (decimal) Math.Sqrt(System.Convert.ToDouble((decimal)value.GetRawValue()));
            }
        }

        private sealed class PopulationStdDev : RunningVariance
        {
            public PopulationStdDev(ColumnInfo columnInfo) : base(columnInfo)
            {
            }

            protected override Object ToResult(IValue value)
            {
                return (decimal) Math.Sqrt(System.Convert.ToDouble((decimal)value.GetRawValue()));
            }
        }

        /// <summary>
        /// Counts non-null values through the cell's own counter and stores the count as the cell's
        /// value, starting from 0. When skipCounting is set, Apply leaves the cell unchanged.
        /// </summary>
        private class CountState : AggregateState
        {
            private bool skipCounting;

            public CountState() : base(null)
            {
            }

            protected virtual Object GetCountValue(CountingValue state)
            {
                return (int) state.GetCount();
            }

            public override CountingValue SelectCell(IEvaluationContext context, int index, bool skip)
            {
                // The flag comes from Prepare and stays on this state until the next SelectCell
                // call.
                skipCounting = skip;
                if (context.Count > index)
                {
                    return (CountingValue) context.Get(index);
                }
                return new CountingValue(0);
            }

            public override IValue Apply(CountingValue state, IValue value)
            {
                if (skipCounting)
                {
                    return state;
                }
                state.Increment();
                state.Replace(GetCountValue(state));
                return state;
            }

            /// <summary>
            /// COUNT reports type 11 and stores an int count, while LongCountState reports 12 and
            /// stores the long count unchanged.
            /// </summary>
            public override int GetDataType()
            {
                return 11;
            }
        }

        private sealed class LongCountState : CountState
        {
            protected override Object GetCountValue(CountingValue state)
            {
                return state.GetCount();
            }

            public override int GetDataType()
            {
                return 12;
            }
        }

        private sealed class MinState : AggregateState
        {
            public MinState(ColumnInfo columnInfo) : base(columnInfo)
            {
            }

            /// <summary>
            /// Keeps the current minimum when it compares less than or equal to the new value, so
            /// on a tie the stored value stays; the first value is taken as it is.
            /// </summary>
            public override IValue Apply(CountingValue state, IValue value)
            {
                IValue result, chosen;
                if (!state.IsNull())
                {
                    if (state.CompareValues(value) <= 0)
                    {
                        IValue current = state;
                        chosen = current;
                    }
                    else
                    {
                        chosen = value;
                    }
                }
                else
                {
                    chosen = value;
                }
                result = chosen;
                state.Replace(result.GetRawValue());
                return state;
            }
        }

        private sealed class MaxState : AggregateState
        {
            public MaxState(ColumnInfo columnInfo) : base(columnInfo)
            {
            }

            /// <summary>
            /// Keeps the current maximum when it compares greater than or equal to the new value;
            /// the first non-null value becomes the maximum.
            /// </summary>
            public override IValue Apply(CountingValue state, IValue value)
            {
                IValue result, chosen;
                if (!state.IsNull())
                {
                    if (state.CompareValues(value) >= 0)
                    {
                        IValue current = state;
                        chosen = current;
                    }
                    else
                    {
                        chosen = value;
                    }
                }
                else
                {
                    chosen = value;
                }
                result = chosen;
                state.Replace(result.GetRawValue());
                return state;
            }
        }
    }
}
