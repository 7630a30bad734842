/*
 * Prepares by building a formula resolver over the connection and walking the query's select with
 * a metadata schema visitor that uses it. Executes without running SQL: it wraps the connection's
 * last stored results in a query result set, or returns an empty result set when none are stored.
 */
using EvdeFen.Sql;
using MelmeTro.core;

namespace DataAccess
{
	internal sealed class CachedResultStatement : MelmeTro.core.EvdeFenStatement
	{
		private MySQL.Core.MySqlProtocolException.StatementContext context = new MySQL.Core.MySqlProtocolException.StatementContext();

		protected internal override void OnPrepare()
		{
			base.OnPrepare();
			// The resolver is assigned before the visitor is created below, because the visitor is
			// handed context.Resolver.
			context.Resolver = new MelmeTro.core.FormulaResolverImpl(_dataConnection);
			((MelmeTro.core.FormulaResolverImpl)context.Resolver).Prepare(_query, (MelmeTro.core.j2cs.JavaHashtable<string, MelmeTro.core.ColumnCollection>)null);
			EvdeFen.Sql.SqlStatement sel = _query.GetSelect();
			EvdeFen.Sql.ISqlQueryVisitor metaSchemaMgr = new MelmeTro.core.MetadataSchemaMgr(_dataConnection, context.Resolver, null, null, null, null);
			((EvdeFen.Sql.SqlQueryStatement)(object)sel).Accept((MelmeTro.core.MetadataSchemaMgr)metaSchemaMgr);
		}

		protected internal override EvdeFen.Sql.IResultSet ExecuteQuery()
		{
			object results = _dataConnection.GetLastResults();
			object qrs = null;
			// No stored results gives an empty result set instead of a null return.
			if (ReferenceEquals(results, null))
			{
				qrs = new MelmeTro.core.EmptyResultSet();
			}
			else
			{
				object res = ((MelmeTro.core.LastResults)results).GetLastResult();
				// A stored result that is not a JavaArrayList of MIRORELItem reaches the
				// constructor as null, because of the as cast.
				qrs = new MelmeTro.core.QueryResultSet(res as MelmeTro.core.j2cs.JavaArrayList<MelmeTro.MIRORELItem>, _query.GetStatement(), _dataConnection, this);
			}
			return qrs as EvdeFen.Sql.IResultSet;
		}

		internal static int MeasureCapture<T0>(T0 capture, char key1, int key2) where T0 : class
		{
			// An argument that is not a regex Capture throws InvalidCastException.
			return ((System.Text.RegularExpressions.Capture)(object)capture).Length;
		}
	}
}
