/*
 * Wraps a formula function as a predicate column. Preparation prepares each child operand, turns
 * every result dimension into a function argument (a constant value or target metadata), and lets
 * the function resolve either a dynamic column binding or a static constant. The binding's data
 * type is kept in dataType and tags every later result. Once Source is set, row execution and
 * finalization return it directly. Otherwise they gather child values per row and evaluate the
 * function over them.
 */
namespace DataAccess
{
	using System;

	using EvdeFen.Sql;

	using execmodel;

	using TDS.Core;

	using MelmeTro.core;
	using MelmeTro.core.j2cs;
	using MelmeTro.Formatters;

	internal sealed class FunctionPredicate : PredicateFunc
	{
		private IFunction function;
		private string alias;
		/// <summary>
		/// Stays -99 until OnPreparePredicateFunc reads the binding's type, so results built before
		/// preparation carry -99.
		/// </summary>
		private int dataType = -99;

		/// <summary>
		/// Keeps int.MaxValue unless SetTargetRank is called on a top-level predicate.
		/// </summary>
		private int targetRank = int.MaxValue;

		public FunctionPredicate(SqlFormulaColumn column, string name, IOperator op, IFunction function)
		: base(column, name, op)
		{
			alias = column.HasAlias() ? column.GetAlias() : null;

			// An absent or empty column alias falls back to the predicate name.
			if (Utilities.IsNullOrEmpty__(alias)) 
			{
				alias = name;
			}

			this.function = function;
		}

		protected override ColumnInfo OnPreparePredicateFunc(ICompilationResult compilation)
		{
			IFunctionArg[] args = new IFunctionArg[Children().Size()];
			int argIndex = 0;

			foreach (IOperand operand in Children())
			{
				operand.Prepare(compilation);

				int ordinal = 0;
				// Every dimension becomes its own argument, with ordinal giving its position
				// within this operand.
				IOperator[] dimensions = (IOperator[])operand.GetResultDimensions();

				foreach (IOperator dimension in dimensions)
				{
					IExtraInfo metaData = null;
					SqlExpression expression = null;
					object value = null;

					if (dimension is IPlugOperand)
					{
						expression = (SqlExpression)((IPlugOperand)dimension).ValueExpression();
					}

					// Only an evaluatable plug expression yields a constant at preparation time.
					if ((expression != null) && (expression.IsEvaluatable()))
					{
						value = expression.Evaluate();
					}

					// Target metadata is fetched only when no SqlValue constant was found, so a
					// constant argument has no metadata.
					if (!(value is SqlValue))
					{
						metaData = dimension.GetTargetMetaData(-1, ordinal);
					}

					ordinal++;
					args[argIndex++] = new App.Messaging.FunctionArgument(
						metaData as ColumnInfo,
						value as SqlValue
					);
				}
			}

			IFunctionArg prepared = (IFunctionArg)function.Prepare(args);

			object binding;

			if (prepared.GetDynamicBinding() != null)
			{
				binding = prepared.GetDynamicBinding();

				// Only a top-level predicate re-wraps the binding under its own alias; nested ones
				// keep the function's binding.
				if (Parent() == null)
				{
					binding = MetaInfo.CreateFrom(
						((ColumnInfo)binding).GetOrdinal(),
						((ColumnInfo)binding).GetTableName(),
						((ColumnInfo)binding).GetTableAlias(),
						((ColumnInfo)binding).GetColumnName(),
						alias,
						(ColumnInfo)binding
					);
				}
			}
			else
			{
				ISqlCloneable staticBinding = 
					prepared.GetStaticBinding();

				// Without a static binding the type stays -99, which also feeds the default column
				// size below.
				int valueType = -99;

				if (staticBinding != null)
				{
					valueType = ((SqlValue)staticBinding).GetDataType();

					Source = SourceColumn.FixSqlValue(
						staticBinding as SqlValue,
						((SqlValue)staticBinding).GetValueAsString(
							TDS_Token.DecodeCachedString(typeof(datepart), 2, 1094182398)
						)
					);
				}
				else
				{
					// A missing static binding still sets Source, so execution yields the null
					// constant.
					Source = Constant.NullValue;
				}

				binding = new MetaInfo(
					-1,
					"<formula>",
					"<formula>",
					"formula",
					ResponseParser.DecodeStringAlternate(7, 333513045, 'À'),
					Name(),
					TargetName(),
					valueType,
					0,
					MetadataUtilExt.GetDefaultColumnSize(
						valueType
					),
					0,
					0,
					false,
					false,
					false,
					true,
					true,
					false,
					false,
					null,
					null,
					null
				);
			}

			dataType = ((ColumnInfo)binding).GetDataType();

			return binding as ColumnInfo;
		}

		public override void SetTargetRank(int rank)
		{
			// Nested predicates ignore rank requests.
			if (Parent() != null)
			{
				return;
			}

			targetRank = rank;
		}

		public override int GetTargetRank()
		{
			return targetRank;
		}

		protected override IValue OnExecutePredicateFunc(IRow row)
		{
			// A constant resolved during preparation skips per-row evaluation.
			if (Source != null)
			{
				return Source as IValue;
			}

			JavaArrayList<object> values = new JavaArrayList<object>();

			foreach (IOperand operand in Children())
			{
				IValue result = (IValue)operand.Exec(row);

				object value = result.GetValue();

				if (value != null)
				{
					// DateTime values are wrapped and adjusted to the operand's type before the
					// function sees them, while null passes through unchanged.
					if (value is DateTime)
					{
						value = new MIRORELDateTime((DateTime) value);
						QueryContext.FixMIRORELDateTimeContainer((MIRORELDateTime) value, result.EvdefenType());
					}
				}
				values.Add(value);

			}

			return new Value(function.Evaluate(values.ToArray(typeof(object))), dataType);
		}

		protected override IValue OnFinalizePredicateFunc(IRow row)
		{
			if (Source != null)
			{
				return Source as IValue;
			}

			JavaArrayList<object> values = new JavaArrayList<object>();

			foreach (IOperand operand in Children())
			{
				IValue result = ((IOperator)operand).Finalize(row) as IValue;

				// A missing finalize result is added as null, so argument positions stay aligned
				// with the children.
				if (result == null)
				{
					values.Add(null);
					continue;
				}

				object value = result.GetValue();

				if(value!=null)
				{
					if (value is DateTime)
					{
						value = new MIRORELDateTime((DateTime) value);
						QueryContext.FixMIRORELDateTimeContainer((MIRORELDateTime) value, result.EvdefenType());
					}
				}

				values.Add(value);
			}

			return new Value(function.Evaluate(values.ToArray(typeof(object))), dataType);
		}
	}
}
