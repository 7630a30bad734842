/*
 * Keeps the per-connection state of a daemon host that runs over a TDS session: the session
 * itself, the current socket writer, two tables keyed by integer id (batch requests and record
 * entries), the last error, and an id counter. Uptime, collation and settings all come from the
 * object returned by the session's GetException, and data sources, catalogs and metrics are also
 * fetched through the session. Ids from NextId can be used as keys for the Set/Get/Close or Reset
 * pairs of either table.
 */
using System;
using System.Collections;
using EvdeFen.Sql;
using MelmeTro.core;
using MelmeTro.core.j2cs;
using TDS.Core;

namespace DataAccess;

internal sealed class CommandContext2 : IDaemonHost
{
	private Exception error;

	private JavaHashtable<int, RecordEntry> recordEntries;

	private CommandContextHolders.State state;

	public CommandContext2(TdsSession a)
	{
		// The counter starts at 1, so the first NextId call returns 1.
		state = new();
		state.NextId = 1;
		state.Batches = new JavaHashtable<int, BatchRequest>() as JavaHashtable<int, BatchRequest>;
		recordEntries = new JavaHashtable<int, RecordEntry>();
		state.Session = a as TdsSession;
		// The writer starts as the object returned by the session's UpdateTimeout, and SetWriter
		// can replace it later.
		state.Writer = (ISocketWriter)a.UpdateTimeout();
	}

	public long GetUptime()
	{
		long c = state.Session.GetException().Uptime;
		return c;
	}

	public TDS_COLLATION GetCollation()
	{
		object c;
		c = state.Session.GetException().Collation;
		return (TDS_COLLATION)c;
	}

	public DaemonDataSource GetDataSource(string a)
	{
		object c;
		c = state.Session.GetDataSource2(a);
		return c as DaemonDataSource;
	}

	public string Describe(SqlParser a, bool b)
	{
		IEnumerable c = state.Session.GetTableCatalog(a, b);
		string e = (string)(object)c;
		return e;
	}

	public ConnectionInfo GetSettings()
	{
		object obj = default(object);
		obj = state.Session.GetException();
		return obj as ConnectionInfo;
	}

	public IDaemonMetrics GetMetrics()
	{
		object a;
		a = state.Session.CloseFile();
		return (IDaemonMetrics)a;
	}

	public BatchRequest GetSessionA(int a)
	{
		object c;
		c = state.Batches.Get(a);
		// The cast uses 'as', so a stored value that is not a BatchRequest comes back as null.
		return c as BatchRequest;
	}

	public void SetSessionA(int id, BatchRequest request)
	{
		state.Batches.Put(id, request);
	}

	public void CloseSession(int a)
	{
		state.Batches.Remove(a);
	}

	public RecordEntry GetSessionB(int a)
	{
		object c = recordEntries.Get(a);
		return c as RecordEntry;
	}

	public void SetSessionB(int id, RecordEntry entry)
	{
		recordEntries.Put(id, entry);
	}

	public void ResetSession(int a)
	{
		recordEntries.Remove(a);
	}

	public ISocketWriter GetWriter()
	{
		object c = state.Writer;
		return c as ISocketWriter;
	}

	public void SetWriter(ISocketWriter writer)
	{
		state.Writer = writer as ISocketWriter;
	}

	public void SetError(Exception error)
	{
		// Only the most recent error is kept, and GetError returns null until one is set.
		this.error = error;
	}

	public Exception GetError()
	{
		Exception result = error;
		return result;
	}

	/// <summary>
	/// Hands out the current value and then increments it, so successive calls give 1, 2, 3 and so
	/// on.
	/// </summary>
	public int NextId()
	{
		int current = state.NextId;
		state.NextId = current + 1;
		return current;
	}

	/// <summary>
	/// Registers the resource resolver once, before the type is first used.
	/// </summary>
	static CommandContext2()
	{
		QueryNormalizer2.RegisterResourceResolver();
	}
}
