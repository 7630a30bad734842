/*
 * Holds a fixed string and returns it for every row, ignoring the row data. GetIndex reports the
 * index passed to the constructor.
 */
using System;
using MelmeTro;

namespace DataAccess
{
	internal sealed class LiteralExpression : MelmeTro.core.ExprEval
	{
		internal int Index;
		private FeedSession.StringHolder literal = new FeedSession.StringHolder();
		public LiteralExpression(int a, string b, int c) : base(c)
		{
			this.Index = a;
			// Stores b unchanged; the cast has no effect on an argument that is already a string.
			this.literal.Text = (object)b as string;
		}
		protected internal override object EvalExpr(string[] a)
		{
			return this.literal.Text;
		}
		/// <summary>
		/// Gets GlobalValue Index
		/// </summary>
		public override int GetIndex()
		{
			return this.Index;
		}
		internal sealed class EvalScope
		{
			internal string Source;
			internal MelmeTro.core.j2cs.JavaHashtable<string, string> Variables;
		}

		static LiteralExpression()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}
	}
}
