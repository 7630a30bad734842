using System;
using System.Data;
using System.Data.Common;

using App.Messaging;

namespace System.Data.CData.DrabeDex
{
	/// <summary>
	/// Reads the rows a GMOMakeShopCommand returns, forward only. Fetched is raised with the
	/// result set as sender each time a stored-procedure result is reached (its output values are
	/// then readable), and Closed once when the reader is closed.
	/// </summary>
	public class GMOMakeShopDataReader : ResultReader
	{
		internal GMOMakeShopDataReader(global::EvdeFen.Sql.IResultSet resultSet, string schemaName, int behavior) : base(resultSet, schemaName, behavior)
		{
		}


		public event EventHandler Fetched
		{
			add { ResultAdvanced += value; }
			remove { ResultAdvanced -= value; }
		}


		public event EventHandler Closed
		{
			add { Closing = (EventHandler)Delegate.Combine(Closing, value); }
			remove { Closing = (EventHandler)Delegate.Remove(Closing, value); }
		}


		/// <summary>
		/// Loads the first result: its columns, whether it has rows and its affected-row count.
		/// The command calls this after attaching its handlers.
		/// </summary>
		internal void Init()
		{
			RefreshRowState();
		}


		public override int Depth
		{
			get { return GetNestingDepth(); }
		}


		public override int FieldCount
		{
			get { return GetColumnCount(); }
		}


		public override int RecordsAffected
		{
			get { return GetRecordsAffected(); }
		}


		public override object this[int ordinal]
		{
			get { return GetValue(ordinal); }
		}


		public override object this[string name]
		{
			get { return GetValue(GetOrdinal(name)); }
		}


		public object GetValue(string name)
		{
			return GetValue(GetOrdinal(name));
		}


		public string GetString(string name)
		{
			return GetString(GetOrdinal(name));
		}
	}
}
