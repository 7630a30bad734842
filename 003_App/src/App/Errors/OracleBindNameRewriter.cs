/*
 * Rewrites SQL parameter references into Oracle positional form and runs prepared Oracle
 * statements through a chain of child statements. The rewriter keeps its numbering per instance,
 * so one instance numbers one command. An OracleStatement must be prepared before it is executed.
 * The first execute call binds on this statement, then prepares each following statement with the
 * same output mode and binds there too. Later calls go straight to the last statement in the
 * chain.
 */
namespace App.Errors
{
	using System;
	
	internal class OracleBindNameRewriter : ExpressionRewriter
	{
	
		private int nextIndex = 1;
	
		private LookupMap<string, string> names = new LookupMap<string, string>();
	
	public OracleBindNameRewriter() : base()
	{
	}
	
	protected override SqlExpression RewriteBindName(SqlExpression a)
	{
		if (!(ExpressionKind.IsParameter(a)))
		{
			return base.RewriteBindName(a);
		}
		SqlParameter c = (SqlParameter)(object)a;
		string d = c.GetName();
		// Names are compared without a leading @ and without case, so @Id, @name and @ID become
		// :1, :2 and :1.
		if (!(RequestHelpers.IsNullOrEmpty(d)) && d.StartsWith("@")) { d = TextUtil.Substring(d, 1); }
		string h = d.ToLower();
		string i;
		if (names.ContainsKey(h))
		{
			i = names.Get(h);
		}
		else
		{
			i = System.Convert.ToString(nextIndex++);
			names.Put(h, i);
		}
		SqlParameter j = new SqlParameter(":" + i);
		SqlExpression l;
		l = j;
		return l;
	}
	}
	
	internal class OracleStatement : OracleStatementBase
	{
		private int result;
		private bool outputMode;
		private OracleStatement next;
		public OracleStatement(string b, TypeMapper c, ConnectionContext d, bool h) : base(b, c, d, h)
		{
		}
		
		public void PrepareQuery(bool b)
		{
			ConnectionContext h = GetContext();
			string i = "Preparing query: {0}";
			int j = 2;
			string[] k = new string[1];
			k[0] = GetText();
			h.Log(i, j, k);
			long c;
			c = GetTypeMapper().ExecuteOutput(GetText(), b);
			// The high 32 bits of the prepared result are the statement handle;
			// TypeMapper.ExecuteOutput has already checked the low 32 bits as a status.
			SetHandle((int)(c >> 32));
			outputMode = b;
		}
		
		public void BindBatch(int[] b, int c)
		{
			GetTypeMapper().BindArray(GetHandle(), b, c);
		}
		
		public void ExecuteBatch(CommandParameters b, int[] c, bool d)
		{
			// Once a child has taken over, every later call is forwarded to it.
			if (next!= null) { next.ExecuteBatch(b, c, d); return; }
			result = GetTypeMapper().BindParameters(GetHandle(), b, GetContext().GetNumberFormat(), c, d, GetContext().GetLobChunkSize());
			OracleStatement h;
			h = (OracleStatement)(object)GetNext();
			if (h!= null)
			{
				h.PrepareQuery(outputMode);
				next = h;
				ExecuteBatch(b, c, d);
			}
		}
		
		public void ExecuteQuery(CommandParameters b, bool c)
		{
			if (next!= null) { next.ExecuteQuery(b, c); return; }
			result = GetTypeMapper().BindParameters(GetHandle(), b, GetContext().GetNumberFormat(), null, true, GetContext().GetLobChunkSize());
			OracleStatement d = (OracleStatement)(object)GetNext();
			if (d!= null)
			{
				d.PrepareQuery(outputMode);
				next = d;
				ExecuteQuery(b, c);
			}
		}
		
		protected internal override OracleStatementBase CreateChild(string b)
		{
			OracleStatementBase c = new OracleStatement(b, GetTypeMapper(), GetContext(), false);
			return c;
		}
		
		protected internal override string GetTraceMessage()
		{
			string b = "Sending query: {0}";
			return b;
		}
		
		protected internal override int GetTraceLevel()
		{
			int b = 2;
			return b;
		}
		
		public override int GetRootHandle()
		{
			// Reports the bind result of the last statement in the chain.
			int b = next == null ? result : next.GetRootHandle();
			return b;
		}
	}
}
