/*
 * Wraps a scalar function call in the expression tree and decides once, in Resolve, whether it
 * yields a constant or must be evaluated per row. Resolve resolves every child and turns each one
 * into a function argument that carries either a value evaluated up front or column metadata. It
 * then hands the arguments to the function's Prepare. A dynamic binding from Prepare becomes the
 * result metadata and leaves evaluation per row. Otherwise the static binding, or a null value, is
 * stored as a constant that EvaluateValue and GetRowValue return without touching the children, so
 * Resolve has to run before either of them.
 */
namespace App.Messaging {
    using System;
    
    
    internal class FormulaColumnExpression2 : ScalarFunctionBase
    {
        
        private EvdeFen.Sql.IFunction function;
        
        /// <summary>
        /// Set only in Resolve, and only when Prepare returned no dynamic binding; once it is
        /// non-null, both evaluation paths return it without evaluating any child.
        /// </summary>
        private IValue constantValue;
        
        /// <summary>
        /// Result metadata set by Resolve, either taken from the dynamic binding or built from the
        /// static value's data type; its data type is attached to every per-row result.
        /// </summary>
        private EvdeFen.Sql.ColumnInfo metaInfo;
        
        internal FormulaColumnExpression2(EvdeFen.Sql.SqlFormulaColumn c, string alias, ExpressionNode parent, EvdeFen.Sql.IFunction func) : 
                base(alias, parent)
        {
            this.function = func;
            base.Accept(c);
        }
        
        protected override EvdeFen.Sql.ColumnInfo GetColumnInfo2(int parentIndex, int index)
        {
            // Until Resolve has stored metadata, this builds it afresh from the parent index on
            // each call and does not cache it; the index argument is not consulted.
            if ((this.metaInfo == null)) {
                return this.BuildMetaColumn(parentIndex);
            }
            return this.metaInfo;
        }
        
        public override void SetChildren(ExpressionBase oldParam, ExpressionBase newParam)
        {
            ItemList<ExpressionBase> pl = this.GetChildren();
            // A null old parameter means append; otherwise the first child that is the same object
            // as oldParam is replaced in place, and if no child is, the list stays unchanged.
            if ((oldParam == null)) {
                pl.Add(newParam);
                return;
            }
            for (int cnt = 0; (cnt < pl.Size()); cnt++) {
                if ((pl.Get(cnt) != oldParam)) {
                    continue;
                }
                pl.Set(cnt, newParam);
                return;
            }
        }
        
        public override ItemList<ExpressionBase> GetChildren()
        {
            if ((base.c == null)) {
                base.c = new ItemList<ExpressionBase>();
            }
            return base.c;
        }
        
        public override bool HasExpression()
        {
            using (ItemEnumerator2<ExpressionBase> iterator10 = this.GetChildren().Iterate()) {
                while (iterator10.MoveNext()) {
                    // Any child without an expression makes the whole call report false; with no
                    // children the result is true.
                    if ((iterator10.s.HasExpression() == false)) {
                        return false;
                    }
                }
            }
            return true;
        }
        
        public override void Resolve(QueryContext2 ctx)
        {
            // One argument per child, in the same positions as the row values that EvaluateValue
            // and GetRowValue pass. A child whose path has more than one element is described by
            // the child node itself.
            EvdeFen.Sql.IFunctionArg[] args = new EvdeFen.Sql.IFunctionArg[this.GetChildren().Size()];
            int cnt = 0;
            using (ItemEnumerator2<ExpressionBase> iterator11 = this.GetChildren().Iterate()) {
                while (iterator11.MoveNext()) {
                    ExpressionBase condition = iterator11.s;
                    condition.Resolve(ctx);
                    ExpressionNode[] path = condition.GetPath();
                    ExpressionNode part = path.Length == 1 ? path[0] : condition;
                    EvdeFen.Sql.ColumnInfo columnInfo = null;
                    EvdeFen.Sql.SqlValue value = null;
                    // Only a column node whose value expression can be evaluated now is folded to
                    // a value, and then no column metadata is fetched for that argument.
                    if ((part is ColumnNode)) {
                        EvdeFen.Sql.SqlExpression expr = ((ColumnNode)(part)).GetValueExpression();
                        if (((expr != null) 
                                    && expr.IsEvaluatable())) {
                            value = expr.Evaluate();
                        }
                    }
                    if ((value == null)) {
                        columnInfo = part.GetColumnInfo(-1, path.Length == 1 ? 0 : -1);
                    }
                    args[cnt++] = new FunctionArgument(columnInfo, value);
                }
            }
            EvdeFen.Sql.IFunctionArg resultArg = this.function.Prepare(args);
            // A dynamic binding wins: constantValue stays null, so every row goes through the
            // function.
            if ((resultArg.GetDynamicBinding() != null)) {
                this.metaInfo = resultArg.GetDynamicBinding();
                return;
            }
            EvdeFen.Sql.SqlValue val = resultArg.GetStaticBinding();
            int dataType = -99;
            // With a static value the constant keeps that value's own data type; without one the
            // constant is the null value and the data type stays -99.
            if ((val != null)) {
                dataType = val.GetDataType();
                this.constantValue = ColumnExpressionBase.CreateValue(val, val.GetValueAsString("<null>"), dataType);
            }
            else {
                this.constantValue = ScalarValue.NullValue;
            }
            this.metaInfo = new EvdeFen.Sql.MetaInfo(-1, "", "", "", "", this.GetName2(), this.GetColumnAlias(), dataType, 0, SchemaSupport.GetDefaultSize(dataType), 0, 0, false, false, false, true, true, false, false, null, null, null);
        }
        
        protected override IValue EvaluateValue(IEvaluationContext env)
        {
            if ((this.constantValue != null)) {
                return this.constantValue;
            }
            ItemList<object> args = new ItemList<object>();
            using (ItemEnumerator2<ExpressionBase> iterator13 = this.GetChildren().Iterate()) {
                while (iterator13.MoveNext()) {
                    // DateTime raw values are wrapped in DateValue before the function sees them,
                    // and arguments keep the child order that Resolve prepared.
                    object arg = iterator13.s.GetValueForRow(env).GetRawValue();
                    if (((arg != null) 
                                && (arg is DateTime))) {
                        arg = new DateValue(((DateTime)(arg)));
                    }
                    args.Add(arg);
                }
            }
            // The result data type comes from metaInfo, or is -99 when Resolve has not run.
            return new RankedValue(this.function.Evaluate(args.ToArray(typeof(object))), ((this.metaInfo == null) ? -99 : this.metaInfo.GetDataType()));
        }
        
        public override IValue GetRowValue(IEvaluationContext env)
        {
            if ((this.constantValue != null)) {
                return this.constantValue;
            }
            ItemList<object> args = new ItemList<object>();
            using (ItemEnumerator2<ExpressionBase> iterator14 = this.GetChildren().Iterate()) {
                while (iterator14.MoveNext()) {
                    // Unlike EvaluateValue, each child is asked for its row value directly, and a
                    // null result becomes a null argument, so positions still line up with the
                    // arguments given to Prepare.
                    IValue arg = ((ExpressionNode)(iterator14.s)).GetRowValue(env);
                    if ((arg != null)) {
                        object value = arg.GetRawValue();
                        if (((value != null) 
                                    && (value is DateTime))) {
                            value = new DateValue(((DateTime)(value)));
                        }
                        args.Add(value);
                    }
                    else {
                        args.Add(null);
                    }
                }
            }
            return new RankedValue(this.function.Evaluate(args.ToArray(typeof(object))), ((this.metaInfo == null) ? -99 : this.metaInfo.GetDataType()));
        }
    }
}
