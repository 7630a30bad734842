/*
 * Base for update handlers, where Execute runs Configure2 and then ExecuteDelete and the request
 * goes out as PATCH. When the UPDATE carries a SELECT, rows are read from the bulk rows table and
 * handed to OnDeleteRows; otherwise BuildDeleteStatement is called. The request is then sent
 * through the responder with this instance as callback, and the results are written. AddRow sends
 * each row to OnDeleteRow while a bulk rows table is in use and to FinishRecord otherwise.
 */
using System;

namespace App.Messaging
{
	//Base class for our update query handlers
	internal abstract class UpdateRequestBase: MakeShopOAuthConnection, CachedQuery, EventSource, IWriteHandler
	{
		protected BulkRowsTable MetadataProvider;
		protected string TableName;
		protected EvdeFen.Sql.ColumnInfo[] Columns;
		protected ItemList2<DataRow2> PendingRows = new ItemList2<DataRow2>();
		public abstract void BuildDeleteStatement();

		//Initial function for update call
		public virtual void Execute(RequestContext3 context)
		{
			Configure2(context);
			ExecuteDelete();
		}
		//Initialize variables called from Execute function
		public virtual void Configure2(RequestContext3 context)
		{
			Configure(context);
			// Set after Configure, so PATCH and the root repeat path override whatever Configure
			// set.
			requestType = "patch";
			repeatElementXPath = "/";
		}
		//Delegates call to internal methods based on type of update/insert
		public virtual void ExecuteDelete()
		{
			if (query.GetUpdate().GetSelect() != null)
			{
				TableName = query.GetUpdate().GetSelect().GetTableName();
				MetadataProvider = connection.GetBulkRowsTable();
				DataRow2[] rows;
				try
				{
					// An empty table name gives null rows, which are still passed to OnDeleteRows.
					rows = (!StringUtil.IsNullOrEmpty(TableName)) ? (MetadataProvider.SelectRows(TableName)) : null;
				}
				catch (System.Exception ex)
				{
					throw new WrappedException2(StringUtil.GetMessage(ex));
				}
				OnDeleteRows(rows);
			}
			else
			{
				BuildDeleteStatement();
			}
			// With no URL the method returns before any request is sent or any result is written.
			if (StringUtil.IsNullOrEmpty(url))
			{
				return;
			}
			requestItem.SetAttributeValue("url", url);
			requestItem.SetAttributeValue("repeatelementxpath", repeatElementXPath);
			requestItem.SetAttributeValue("requesttype", requestType);
			request.CallWithCallback((CachedQuery)responder, requestItem, this);
			// Result info is written when the bulk rows table was used; otherwise any collected
			// records are reported along with their count.
			if (MetadataProvider != null)
			{
				ProviderHelper.WriteResultInfo(Columns, MetadataProvider, PendingRows, request, TableName);
			}
			else if (records.Count() > 0)
			{
				AffectedRowsHandler.WriteAffectedRows(request, records.Count());
				AffectedRowsHandler.WriteRecords(request, records);
			}
		}

		//Executed when extracting metadata for tables
		public virtual void OnDeleteRows(DataRow2[] rows)
		{
			// Throws unless overridden, as OnDeleteRow does, so a subclass that uses the SELECT
			// path needs both.
			throw new MirorelException("Generic Update", "You must override this method.");
		}

		//Make updates to the API
		public virtual void OnDeleteRow(DataRow2 row)
		{
			throw new MirorelException("Generic Update", "You must override this method.");
		}

		public virtual void AddRow(DataRow2 row)
		{
			if (MetadataProvider != null)
			{
				OnDeleteRow(row);
			}
			else
			{
				FinishRecord(row);
			}
		}

		public virtual void FinishRecord(DataRow2 row)
		{
			request.PushResults();
		}

		public string GetDescription()
		{
			return null;
		}
	}
}
