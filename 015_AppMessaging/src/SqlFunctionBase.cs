/*
 * Base class for the SQL functions above. It stores each function's name, return-type code and
 * allowed argument range, and supplies the common argument-count and SQL NULL checks. Subclasses
 * implement Evaluate and normally call CheckArgumentCount first. Prepare folds calls whose
 * arguments are all statically bound by evaluating them immediately; otherwise it returns result
 * metadata so the call can be evaluated later. All subclasses share one static ArgumentConverter.
 */
using EvdeFen;
using EvdeFen.Sql;
using System;

namespace App.Messaging
{
	internal abstract class SqlFunctionBase : IFunction
	{
		private readonly string name;
		private readonly int returnDataType;
		private readonly int minArgs;
		private readonly int maxArgs;

		/// <summary>
		/// A bound of -1 turns off that side of the range check in CheckArgumentCount, when the
		/// minimum and maximum differ.
		/// </summary>
		public SqlFunctionBase(string name, int returndatatype, int minargs, int maxargs)
		{
			this.name = name;
			this.returnDataType = returndatatype;
			minArgs = minargs;
			this.maxArgs = maxargs;
		}

		/// <summary>
		/// Receives plain objects. Prepare unwraps SqlValue bindings before calling it, while other
		/// callers may pass SqlValue instances, which IsNullValue also recognises.
		/// </summary>
		public abstract object Evaluate(object[] p0);

		public string GetName()
		{
			return name;
		}

		public int GetReturnDataType()
		{
			return this.returnDataType;
		}

		/// <summary>
		/// Prepare never calls this method, so constant folding depends only on whether the
		/// arguments are bound.
		/// </summary>
		public virtual bool IsDeterministic()
		{
			return false;
		}

		public int GetMaxArgs()
		{
			return this.maxArgs;
		}

		public int GetMinArgs()
		{
			return minArgs;
		}

		public virtual bool IsServerSideFunction()
		{
			return false;
		}

		public virtual bool IsAggregateFunction()
		{
			return false;
		}

		public virtual IFunctionArg Prepare(IFunctionArg[] args)
		{
			// j stops at the first null argument or argument without a static binding. It equals
			// args.Length only when every argument is bound, and also when there are no arguments,
			// in which case Evaluate runs at prepare time with an empty array.
			int j = 0;
			for (; j < args.Length; j++)
			{
				if (args[j] == null || args[j].GetStaticBinding() == null)
				{
					break;
				}
			}
			if (args.Length == j)
			{
				object[] argVals = new object[args.Length];
				for (int i = 0; i < args.Length; i++)
				{
					// Each static binding is turned back into a plain object so Evaluate sees the
					// same kinds of values as at run time.
					argVals[i] = SqlUtilities.GetObjectFromSqlValue(args[i].GetStaticBinding());
				}
				// Any exception thrown by Evaluate, such as an invalid part name or a wrong
				// argument count, propagates out of Prepare.
				object func = Evaluate(argVals);

				// The result is wrapped with the declared return-type code, not a type inferred
				// from the value.
				SqlValue val = new SqlValue(GetReturnDataType(), func);

				return new FunctionArgument(null, val);
			}
			else
			{
				// Without constant arguments, the call returns a column description that carries
				// the function name and return type but no value.
				return new FunctionArgument(new MetaInfo(-1, "", "", "", "", GetName(), GetName(), GetReturnDataType(), 0, 0, 0, 0, false, false, false, true, true, false, false, null, null, null), null);
			}
		}

		protected void CheckArgumentCount(object[] args)
		{
			// A null argument array counts as zero arguments.
			int len = args == null ? 0 : args.Length;

			// With a fixed arity, the length must match exactly, and the message names the count.
			// For example, DATE_FORMAT (2, 2) called with three arguments throws "Two parameters
			// are required."
			if (minArgs == this.maxArgs)
			{
				if (minArgs == 0 && len != 0)
				{
					throw ErrorMessages.CreateException("Function", ErrorMessages.Format("No parameters are accepted.", new object[0]), new object[0]);
				}
				if (minArgs == 1 && len != 1)
				{
					throw ErrorMessages.CreateException("Function", ErrorMessages.Format("You must set one parameter.", new object[0]), new object[0]);
				}
				if (minArgs == 2 && len != 2)
				{
					throw ErrorMessages.CreateException("Function", ErrorMessages.Format("Two parameters are required.", new object[0]), new object[0]);
				}
				if (minArgs == 3 && len != 3)
				{
					throw ErrorMessages.CreateException("Function", ErrorMessages.Format("You must set three parameters.", new object[0]), new object[0]);
				}

				if (minArgs == 4 && len != 4)
				{
					throw ErrorMessages.CreateException("Function", ErrorMessages.Format("You must set four parameters.", new object[0]), new object[0]);
				}
				if (minArgs == 5 && len != 5)
				{
					throw ErrorMessages.CreateException("Function", ErrorMessages.Format("You must set five parameters.", new object[0]), new object[0]);
				}

				if (minArgs == 7 && len != 7)
				{
					throw ErrorMessages.CreateException("Function", ErrorMessages.Format("You must set seven parameters.", new object[0]), new object[0]);
				}

				if (minArgs == 8 && len != 8)
				{
					throw ErrorMessages.CreateException("Function", ErrorMessages.Format("Eight parameters are required.", new object[0] { }), new object[0]);
				}
			}
			else
			{
				// With a range, each bound is checked separately. For example, DATEPART (2, 3)
				// called with one argument throws "You must set 2 to 3 parameters."
				if (minArgs > -1 && len < minArgs)
				{
					throw ErrorMessages.CreateException("Function", ErrorMessages.Format("You must set {0} to {1} parameters.", new object[] { minArgs, this.maxArgs }), new object[0]);
				}
				if (this.maxArgs > -1 && len > this.maxArgs)
				{
					throw ErrorMessages.CreateException("Function", ErrorMessages.Format("You must set {0} to {1} parameters.", new object[] { minArgs, this.maxArgs }), new object[0]);
				}
			}
		}

		protected bool IsNullValue(object val)
		{
			if (val == null)
			{
				return true;
			}
			else if (val is SqlValue && ((SqlValue)val).GetValueType() == SqlValueType.NULL)
			{
				return true;
			}
			return false;
		}
		/// <summary>
		/// One converter instance is shared by every subclass through this static field.
		/// </summary>
		protected static ArgumentConverter Converter = new ArgumentConverter();
	}
}
