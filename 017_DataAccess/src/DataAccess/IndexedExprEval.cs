/*
 * Evaluates one operand of a condition against a row of column values: a column-reference operand
 * reads the value at that column, and anything else is treated as a literal. Row values become
 * invariant-culture doubles unless string comparison is forced or the value is quoted, in which
 * case they are unquoted. Any failure is rethrown carrying this operand's Index.
 */
using System;
using System.Linq;
using MelmeTro;

namespace DataAccess
{
	internal sealed class IndexedExprEval : MelmeTro.core.ExprEval
	{
		internal int Index;
		public IndexedExprEval(int a, string b, int c) : base(c)
		{
			this.Index = a;
			this.zc = b;

		}
		protected internal override object EvalExpr(string[] a)
		{
			int colvalindex = -1;
			bool flag;
			string obj;
			try
			{
				flag = !StringMatcher3.Matches<string, string>(zc, ResponseParser.DecodeStringAlternate(6, 333518377, '\u009F'), 'N', '.');
				if (!flag)
				{
					// The text after the first two characters is the one-based column number, so
					// "..3" gives 3 - 1 = 2; unparsable text becomes -1 - 1 = -2, which the range
					// check rejects.
					obj = MelmeTro.core.j2cs.Converter.GetSubstring(zc, 2);
					colvalindex = MelmeTro.core.Utilities.GetValueAsInt(obj, (int)-1) - 1;
					flag = (a == null) || (a.Length <= colvalindex) || (colvalindex <= -1);
				}
				// A non-reference operand, a null row or an out-of-range column all fall back to
				// the operand text itself, numeric with default 0 unless strings are forced.
				if (flag)
				{
					if (ForceStringComparation())
					{
						return zc;
					}
					return MelmeTro.core.Utilities.GetValueAsDouble((string)zc, (double)0);
				}
				obj = a[colvalindex];
				try
				{
					flag = !MelmeTro.core.Utilities.IsNullOrEmpty(obj);
					if (flag && !ForceStringComparation() && !IsQuoted(obj))
					{
						return MelmeTro.core.Utilities.GetValueAsDoubleInvariant(obj, (double)0);
					}
				}
				catch (Exception)
				{
				}

				return Unquote(obj);
			}
			catch (Exception e)
			{
				throw new MelmeTro.core.ExprEvalException(this.Index, ConditionNormalizer2.ConcatOrReplace<string, string, string>(MelmeTro.core.ConnectionOption.DecodeString(7, 1116023014, 0), zc, nsoftware.IPWorks.ECertMgr.Ⴍ(0, 0, 675264470), 'Ȏ', 612), e);
			}
		}
		/// <summary>
		/// Gets GlobalValue Index
		/// </summary>
		public override int GetIndex()
		{
			return this.Index;
		}
		/// <summary>
		/// Two alternative pairs of delimiter tests are checked, each also requiring at least two
		/// characters.
		/// </summary>
		private static bool IsQuoted(string expr)
		{
			bool result;
			if (MelmeTro.core.Utilities.IsNullOrEmpty(expr))
			{
				result = false;
			}
			else if (StringMatcher3.Matches<string, string>(expr, StringResolver.DecodeString(5L, null, 994161534, 6), 'ʤ', '˄')
				&& StringMatcher3.Matches<string, string>(expr, StringResolver.DecodeString(7L, null, 994161520, 8), 'ʡ', 'ˀ')
				&& execmodel.ExistsExecutor.ParseOrLength<string>(expr, '\u0091', '¥') >= 2)
			{
				result = true;
			}
			else
			{
				result = StringMatcher3.Matches<string, string>(expr, StringResolver.DecodeString(13L, null, 994163252, 2), 'ł', 'Ģ')
					&& StringMatcher3.Matches<string, string>(expr, StringResolver.DecodeString(15L, null, 994163252, 2), 'ɤ', 'ȅ')
					&& expr.Length >= 2;
			}
			return result;
		}
		private static string Unquote(string expVal)
		{
			string value;
			if (IsQuoted(expVal))
			{
				// Drops the first character and stops one short of the length-derived end,
				// removing both delimiters.
				value = MelmeTro.core.j2cs.Converter.GetSubstring(expVal, 1, execmodel.ExistsExecutor.ParseOrLength<string>(expVal, '«', '\u009F') - 1);
			}
			else
			{
				value = expVal;
			}
			return value;
		}
		static IndexedExprEval()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}
	}
}
