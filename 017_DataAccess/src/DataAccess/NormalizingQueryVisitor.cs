/*
 * Walks a parsed SQL tree and passes each nested subquery, from a derived table or an EXISTS
 * condition, back to the parent pipeline's Normalize with the stored metadata. Errors from those
 * nested calls are gathered rather than thrown, so the walk goes on past a failing subquery.
 */
using EvdeFen.Sql;
using System;
using System.Collections.Generic;

namespace DataAccess
{
	internal sealed class NormalizingQueryVisitor : ISqlQueryVisitor
	{
		private readonly PipelineBase parent;

		/// <summary>
		/// Owned by the caller, which must read it after the walk to learn of failures.
		/// </summary>
		private readonly IList<Exception> exceptions;

		private TlsSmpTransport.MetadataHolder metadataHolder;

		public NormalizingQueryVisitor(PipelineBase parent, IList<Exception> exceptions, IDataMetadata dataMetadata)
		{
			this.parent = parent;
			this.exceptions = exceptions;
			metadataHolder.Metadata = dataMetadata;
		}

		public void Visit(SqlTable sqlTable)
		{
			if (sqlTable.IsNestedQueryTable())
			{
				try
				{
					parent.Normalize(sqlTable.GetQuery(), metadataHolder.Metadata);
				}
				catch (Exception ex)
				{
					exceptions.Add(ex);
				}
			}
			if (sqlTable.IsNestedJoinTable())
			{
				try
				{
					Visit(sqlTable.GetNestedJoin());
				}
				catch (Exception ex2)
				{
					exceptions.Add(ex2);
				}
			}
			if (sqlTable.HasJoin())
			{
				SqlJoin joinTable = (SqlJoin)sqlTable.GetJoin();
				// Unlike the nested cases, this step has no try, so an exception from the cast or
				// join lookup reaches the caller.
				Visit(joinTable.GetTable());
			}
		}

		/// <summary>
		/// Statements and columns are left untouched; only tables and EXISTS conditions lead to
		/// nested Normalize calls.
		/// </summary>
		public void Visit(SqlStatement query)
		{
		}

		public void Visit(SqlColumn column)
		{
		}

		public void Visit(SqlConditionNode node)
		{
			if (!((object)node is SqlConditionExists))
			{
				return;
			}
			try
			{
				parent.Normalize(((SqlConditionExists)(object)node).GetSubQuery(), metadataHolder.Metadata);
			}
			catch (Exception ex)
			{
				exceptions.Add(ex);
			}
		}
	}
}
