/*
 * Applies a one-operand operation, chosen by the code Ⴅ, to the value of a wrapped expression
 * evaluated on the same row. Numeric values go through the switch. Non-numeric values are matched
 * case-insensitively against two fixed strings, but only under code 12. GetIndex reports the
 * wrapped expression's index.
 */
using System;
using MelmeTro;

namespace DataAccess
{
	internal sealed class RelationalExpression : MelmeTro.core.ExprEval
	{
		internal sealed class ParseState
		{
			internal bool Found;
			internal bool Negate;
			internal MelmeTro.core.CSVEvents Events;
			internal char Quote;
			internal char Delimiter;
		}
		private RpcRequestHandler.RpcState state = new RpcRequestHandler.RpcState();
		public RelationalExpression(int a, MelmeTro.core.ExprEval b, int c) : base(c)
		{
			this.Ⴅ = a;
			this.state.ExprEval = (object)b as MelmeTro.core.ExprEval;

		}
		protected internal override object EvalExpr(string[] a)
		{
			double d;
			object obj;
			bool result;
			object fun;
			fun = state.ExprEval.EvalExpr(a);
			result = !(MelmeTro.core.ExprEval.IsNumber(fun));
			if (result)
			{
				if (Ⴅ == 12 && SupportStringComparation() && fun != null)
				{
					if (MelmeTro.core.Utilities.EqualIgnoreCaseInvariant((string)fun, ReturnValueCommand.DecodeTableEntry(1079452926, 30, 7, 0L)))
					{
						return false;
					}
					if (MelmeTro.core.Utilities.EqualIgnoreCaseInvariant((string)fun, TDS.Core.TDS_Token.DecodeCachedString(typeof(Community.CsharpSqlite.Sqlite3.dxalarmCallback), 5, 1094166854)))
					{
						return true;
					}
				}
				// Returned for any non-numeric value not matched above, including null.
				return DaemonDataSourceFactory.ResolveName('F', 1, 1485140028, typeof(MetadataLevelFormula));
			}
			d = MelmeTro.core.ExprEval.ConvertToDouble(fun);
			switch (Ⴅ)
			{
				case 11:
					obj = 0d - d;
					break;
				case 12:
					// Treats the number as a condition: 2.5 gives 0, while 0 or -3 gives 1.
					obj = d > 0d ? 0 : 1;
					break;
				case 13:
					// Truncates toward zero before taking the complement: 5.7 becomes 5, giving
					// -6.
					obj = ~(int)d;
					break;
				default:
					obj = null;
					break;
			}
			return obj;
		}
		/// <summary>
		/// Gets GlobalValue Index
		/// </summary>
		public override int GetIndex()
		{
			int result = state.ExprEval.GetIndex();
			return result;
		}
		static RelationalExpression()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}
	}
}
