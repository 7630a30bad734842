using EvdeFen.Sql;
using MelmeTro;
using MelmeTro.core;
using System;

namespace DataAccess
{
	/// <summary>
	/// The script operation behind a pseudo table: runs the context's parsed query on its data access
	/// and hands the result set to the subclass, which pushes it as rows or as an affected-row count
	/// (015's QueryCommandBase; the context objects are the ones SqlQueryOperation reads).
	/// </summary>
	internal abstract class PseudoTableCore : MIRORELOperation
	{
		private MIRORELContext context;

		public string Info()
		{
			return null;
		}

		public void Exec(MIRORELContext context)
		{
			this.context = context;
			SqlParser parser = (SqlParser)context.GetObject(TDS.Core.TDS_Token.DecodeCachedString(typeof(NativeApi.ReleaseModuleDelegate), 8, 1094175997));
			QueryParameterCollection parameters = (QueryParameterCollection)context.GetObject(nsoftware.IPWorks.ECertMgr.DecodeString(14, 5, 675256665));
			IDataAccess dataAccess = (IDataAccess)context.GetObject(ReturnValueCommand.DecodeTableEntry(1079444119, 28, 6, 14L));
			IResultSet resultSet = null;
			try
			{
				// A data access whose next element is itself one runs the query there.
				IDataAccess next = dataAccess.GetNext() as IDataAccess;
				resultSet = (next ?? dataAccess).ExecuteQuery(new SQLQuery(parser, 1), parameters, 0);
				PushResultSet(resultSet);
			}
			catch (Exception ex)
			{
				throw new MIRORELException(nsoftware.IPWorks.ECertMgr.DecodeString(6, 3, 675255972), Utilities.GetExceptionMessage(ex), ex);
			}
			finally
			{
				if (resultSet != null)
				{
					try
					{
						resultSet.Close();
					}
					catch (Exception)
					{
					}
				}
			}
		}

		protected internal abstract void PushResultSet(IResultSet rs);

		/// <summary>
		/// One output item a row, each value under its column's alias.
		/// </summary>
		protected internal void PushQueryResultSet(IResultSet rs)
		{
			ColumnInfo[] columns = rs == null ? null : rs.GetMetadata();
			if (columns == null)
			{
				return;
			}
			while (rs.Next())
			{
				for (int i = 0; i < columns.Length; i++)
				{
					context.SetOutput(columns[i].GetColumnAlias() ?? columns[i].GetColumnName(), (string)rs.GetValue(i, 16));
				}
				context.PushItem();
			}
		}

		/// <summary>
		/// One output item with the affected-row count.
		/// </summary>
		protected internal void PushNonQueryResultSet(IResultSet rs)
		{
			if (rs == null)
			{
				return;
			}
			context.SetOutput(App.Messaging.SchemaColumnNames.AffectedRows, "" + rs.GetRowsAffected());
			context.PushItem();
		}
	}
}
