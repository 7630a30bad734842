/*
 * Evaluates a named function over a list of argument formulas. Each call evaluates every argument
 * against the current row, then passes the results to the function found by name in the evaluation
 * context. The function lookup and the return type are each resolved once and cached, so an
 * instance stays bound to what the first context returned. GetArgumentCount and GetArgument let
 * subclasses and the assembly read the argument formulas.
 */
using MelmeTro.core.j2cs;
using MelmeTro.core;

namespace DataAccess
{
	/// <summary>
	/// Module Which converts a general formula into an IFormula
	/// </summary>
	internal class FunctionFormula : IFormulaEx
	{
		private readonly JavaArrayList<IFormulaEx> arguments;
		/// <summary>
		/// Buffer sized once from the argument count and overwritten on every Evaluate call, so
		/// concurrent calls on one instance share it.
		/// </summary>
		private readonly object[] argumentValues;
		private EvdeFen.Sql.IFunction resolvedFunction = null;
		private ReturnTypeInfo returnType;
		internal ReturnTypeInfo ReturnInfo = null;
    private FeedSession.StringHolder name = new FeedSession.StringHolder();

		public FunctionFormula(string a, JavaArrayList<IFormulaEx> b)
		{
      var c = a;
      this.name.Text = ((string)((object)c));
			arguments = b;
			resolvedFunction = null;
			argumentValues = new object[arguments.Size()];
		}

		public object Evaluate(MelmeTro.core.EvalContext a, EvdeFen.Sql.IResultSet b)
		{
			object result;
			// Arguments are evaluated left to right before the function is resolved, so an error
			// in an argument surfaces before an unknown-function error.
			for (int i = 0; i < argumentValues.Length; i++)
			{
				argumentValues[i] = arguments.Get(i).Evaluate(a, b);
			}
			result = ((EvdeFen.Sql.IFunction)ResolveFunction(a)).Evaluate(argumentValues);
			return result;
		}

		public virtual ReturnTypeInfo GetReturningDataType(MelmeTro.core.EvalContext a)
		{
			if (returnType == null)
			{
				var conn = a.GetConnection();
        var function = ResolveFunction(a);
				int dataType = ((EvdeFen.Sql.IFunction)function).GetReturnDataType();
				// Size, precision and scale come from the connection for the function's data type;
				// the result is read as an int array whose first three entries are used in that
				// order.
				object columnSize = MelmeTro.core.MetadataUtil.ResolveColumnSize((EvdeFen.Sql.IDataConnection)(conn), dataType, null, null, null, false);
				returnType = new ReturnTypeInfo((int)dataType, (((int[])columnSize))[0], ((int[])columnSize)[1], ((int[])columnSize)[2]);
			}
			return (ReturnTypeInfo)returnType;
		}

		protected internal int GetArgumentCount()
		{
			return arguments.Size();
		}

		protected internal IFormulaEx GetArgument(int a)
		{
			return (IFormulaEx)arguments.Get(a);
		}

		private EvdeFen.Sql.IFunction ResolveFunction(MelmeTro.core.EvalContext a)
		{
			if (resolvedFunction == null)
			{
				try
				{
					resolvedFunction = a.GetFunction(name.Text);
				}
				catch (System.Exception e)
				{
					throw (System.Exception)((System.Exception)e);
				}
				// A null lookup result means the context has no function under this name, and it
				// raises an exception rather than caching null.
				if (resolvedFunction == null)
				{
					throw new System.Exception("Unexpected condition - ReturnType == null. Fname: " + name.Text + " not supported. ");
				}
			}
			return (EvdeFen.Sql.IFunction)resolvedFunction;
		}

		static FunctionFormula()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		internal sealed class FunctionFormulaCache
		{
			internal JavaHashtable<string, string> Entries;

			internal FunctionFormulaCache()
			{ 
			}
		}
	}
}
