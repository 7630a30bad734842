/*
 * Base for windowing predicate functions that picks a concrete subclass by the formula's column
 * name and runs that subclass's window hooks. During execution each child operand is evaluated
 * against the source row, and the results go to EvaluateWindow. During finalization each child is
 * finalized against the target row, and the results go to FinalizeWindow. Preparation only
 * prepares the children.
 */
using EvdeFen.Sql;
using MelmeTro;
using MelmeTro.core.j2cs;
using MelmeTro.Formatters;
using System;
using Community.CsharpSqlite.SQLiteClient;
using System.Data.SqlTypes;
using MelmeTro.core;
using nsoftware.IPWorks;
using DataAccess;

namespace execmodel
{
    public abstract class WindowingFunc : PredicateFunc
    {
        public const string TumblingWindow = "TumblingWindow";
        public const string HoppingWindow = "HoppingWindow";
        internal int windowIndex;
        protected abstract IValue EvaluateWindow(JavaArrayList<IValue> prms, object timestamp);
        protected abstract IValue FinalizeWindow(JavaArrayList<IValue> prms);

        public static IOperand CreateFunction(SqlFormulaColumn formula, IOperator parentOperator)
        {
            // The name match ignores case, so "tumblingwindow" also selects the specialized
            // function.
            if (Utilities.EqualsIgnoreCase__(formula.GetColumnName(), TumblingWindow))
            {
                return new SpecializedWindowFunction(formula, parentOperator);
            }
            else if (Utilities.EqualsIgnoreCase__(formula.GetColumnName(), HoppingWindow))
            {
                return new FormulaWindowFunction(formula, parentOperator);
            }
            else
            {
                // Any other name throws, with the column name substituted into the
                // unsupported-definition message.
                throw new Exception(Resources.FUNC_ERR_UNSUPPORTED_DEF.Replace(Resources.FMT_STR_FIRST_ARG, formula.GetColumnName()));
            }
        }

        /// <summary>
        /// Returns the formula that was stored at construction.
        /// </summary>
        public SqlFormulaColumn GetNormalizedFormula()
        {
            SqlFormulaColumn col = normalizedFormula;

            return col;
        }

        private SqlFormulaColumn normalizedFormula;

        protected WindowingFunc(SqlFormulaColumn formula, String name, IOperator parent)
            : base(formula, name, parent)
        {
            normalizedFormula = formula as SqlFormulaColumn;
        }

        protected override ColumnInfo OnPreparePredicateFunc(ICompilationResult queryCompilationResult)
        {
            foreach (IOperand operand in Children())
            {
                operand.Prepare(queryCompilationResult);
            }

            // No column info is produced here, so null is returned after all children are
            // prepared.
            return null;
        }

        protected override IValue OnExecutePredicateFunc(IRow source)
        {
            JavaArrayList<IValue> arguments = new JavaArrayList<IValue>();

            foreach (IOperand operand in Children())
            {
                IValue temp = operand.Exec(source) as IValue;
                arguments.Add(temp);
            }

            // Arguments keep the order of Children(), and no timestamp is passed on this path.
            return EvaluateWindow(arguments, null);
        }

        protected override IValue OnFinalizePredicateFunc(IRow target)
        {
            JavaArrayList<IValue> arguments = new JavaArrayList<IValue>();

            foreach (IOperand operand in Children())
            {
                // Each child must be an IOperator, or this cast throws during finalization.
                IValue temp = ((IOperator)operand).Finalize(target) as IValue;
                arguments.Add(temp);
            }

            return FinalizeWindow(arguments);
        }
    }
}
