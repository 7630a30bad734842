using System;
using System.Collections.Generic;
using MelmeTro.core;
using EvdeFen.Sql;

namespace DataAccess
{
	/// <summary>
	/// Writes every implicit join (a comma in the FROM list) of a select as a join of one given
	/// type, keeping its table, condition and flags; nested queries and both sides of a union are
	/// rewritten the same way.
	/// </summary>
	internal sealed class JoinTypeNormalizer : QryNormalizePipeLine
	{
		private readonly JoinType joinType;

		public JoinTypeNormalizer(QryNormalizePipeLine next, IList<Exception> exceptions, JoinType joinType)
			: base(next, exceptions)
		{
			this.joinType = joinType;
		}

		static JoinTypeNormalizer()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		public override void Normalize(SqlStatement statement, IDataMetadata metadata)
		{
			if (!(statement is SqlQueryStatement))
			{
				return;
			}
			if (statement is SqlSelectUnionStatement)
			{
				Normalize(((SqlSelectUnionStatement)statement).GetLeft(), metadata);
				Normalize(((SqlSelectUnionStatement)statement).GetRight(), metadata);
				return;
			}
			SqlSelectStatement select = (SqlSelectStatement)statement;
			select.Accept(new NormalizingQueryVisitor(this, exceptions, metadata));
			SqlTable table = select.GetTable();
			if (table == null || joinType == JoinType.COMMA)
			{
				return;
			}
			SqlTable rewritten = Rewrite(table);
			if (rewritten != table)
			{
				select.SetTable(rewritten);
			}
		}

		/// <summary>
		/// Rebuilds the tables above each comma join; a chain without one comes back as the same
		/// instance.
		/// </summary>
		private SqlTable Rewrite(SqlTable table)
		{
			SqlJoin join = table.GetJoin();
			while (join != null)
			{
				if (join.GetJoinType() == JoinType.COMMA)
				{
					SqlJoin replacement = new SqlJoin(joinType, join.GetTable(), join.GetCondition(), join.IsEach(), join.HasOuter());
					table = QueryRewriter.RebindJoinTable(table, join, replacement);
					join = replacement;
				}
				join = join.GetTable().GetJoin();
			}
			return table;
		}
	}
}
