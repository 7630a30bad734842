/*
 * Base for insert handlers, where Execute runs Configure2 and then ExecuteDelete. For an INSERT
 * with a SELECT, rows are read from the connection's bulk rows table and given to OnDeleteRows;
 * otherwise BuildDeleteStatement prepares the request. When a responder is set, a POST goes
 * through it with this instance passed as callback. AddRow then routes each row to OnDeleteRow or
 * FinishRecord, depending on whether the bulk rows table was used.
 */
using System;
using EvdeFen.Sql;

namespace App.Messaging
{
	//Base class for our Insert query handlers
	internal abstract class InsertRequestBase : MakeShopOAuthConnection, EventSource, CachedQuery, IWriteHandler
	{
		/// <summary>
		/// Set only on the INSERT with SELECT path, and whether it is non-null picks AddRow's
		/// branch and the way results are written.
		/// </summary>
		protected BulkRowsTable MetadataProvider;
		protected string TableName;
		protected ColumnInfo[] Columns;
		protected ItemList2<DataRow2> PendingRows = new ItemList2<DataRow2>();

		public abstract void BuildDeleteStatement();
		//Inital function for handling insert statements
		public virtual void Execute(RequestContext3 context)
		{
			Configure2(context);
			ExecuteDelete();
		}
		//Initializes variables for later use when handling insert statements
		public virtual void Configure2(RequestContext3 context)
		{
			Configure(context);
			// Assigned after Configure, so these values win over anything Configure set.
			repeatElementXPath = "/";
			requestType = "post";
		}
		//Handles extracting table information and 
		//making calls to extract metadata
		public virtual void ExecuteDelete()
		{
			//Get SqlSelect for insert
			SqlStatement statement = GetInsertSelect(query);
			if (statement != null)
			{
				//TableInfo
				TableName = statement.GetTableName();
				MetadataProvider = connection.GetBulkRowsTable();
				DataRow2[] rows;
				try
				{
					// An empty table name gives null rows, which are still passed to OnDeleteRows.
					rows = (!StringUtil.IsNullOrEmpty(TableName)) ? (MetadataProvider.SelectRows(TableName)) : null;
				}
				catch (System.Exception ex)
				{
					// A failure while reading the rows is rethrown as a WrappedException2 built
					// from its message.
					throw new WrappedException2(MailException.GetMessage(ex));
				}
				OnDeleteRows(rows);
			}
			else
			{
				BuildDeleteStatement();
			}
			if (responder != null)
			{
				requestItem.SetAttributeValue("url", url);
				requestItem.SetAttributeValue("repeatElementXPath", repeatElementXPath);
				requestItem.SetAttributeValue("requesttype", requestType);
				request.CallWithCallback((CachedQuery)responder, requestItem, this);
			}
			// With a bulk rows table the result info is written; otherwise any collected records
			// are reported along with their count.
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
		//Extracts insert table information
		public virtual SqlStatement GetInsertSelect(SqlParser parser)
		{
			// Only an INSERT yields its SELECT; any other statement returns null, which sends
			// ExecuteDelete down the BuildDeleteStatement path.
			if (parser.GetStatement() is SqlInsertStatement)
			{
				return parser.GetInsert().GetSelect();
			}
			return null;
		}

		//Executed when extracting table metadata
		public virtual void OnDeleteRows(DataRow2[] rows)
		{
			// The base versions throw, so a subclass that reaches the SELECT path must override
			// both this and OnDeleteRow.
			throw new MirorelException("Generic Insert", "You must override this method.");
		}

		//Executed when inserting a row into API
		public virtual void OnDeleteRow(DataRow2 row)
		{
			throw new MirorelException("Generic Insert", "You must override this method.");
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
