using System;
using EvdeFen.Sql;


namespace App.Messaging
{
	//Base class for our Select query handlers
	internal abstract class GetRequestBase: MakeShopOAuthConnection, CachedQuery, EventSource, IReadHandler
	{
		protected PropertyMap CachedRecord;
		protected int RowCount;
		protected string NextRowsToken;
		protected PropertyMap RowValues = new PropertyMap();
		public abstract void BuildRequest();
		//Initalize function for the Select query handlers
		public virtual void Execute(RequestContext3 context)
		{
			PrepareGet(context);
			Execute();
		}
		//Initalize variables for later use when Selecting data
		public virtual void PrepareGet(RequestContext3 context)
		{
			Configure(context);
			repeatElementXPath = "/";
			requestType = "get";
		}
		public virtual void Execute()
		{
			AppendColumnParameters();
			request.CallWithCallback((CachedQuery)responder, requestItem, this);
		}
		protected virtual void AppendColumnParameters()
		{
			statementTranslator.Translate();
			// The next-page token is read before BuildRequest, so subclasses can use it when
			// building the URL.
			NextRowsToken = requestItem.GetValue("rows@next");
			BuildRequest();
			for (int index = 0; index < schema.Count(); index++)
			{
				ColumnInfo column = schema.ColumnAt(index);
				if (!StringUtil.IsNullOrEmpty(column.GetExtraInfo(SqlRequestHandlerBase.AggregateAttribute)))
				{
					string path = repeatElementXPath + column.GetExtraInfo(SqlRequestHandlerBase.AggregateAttribute);
					// The "#" suffix names a repeated attribute, so each aggregate column adds one
					// more name/path pair.
					requestItem.SetAttributeValue("aggregatename#", column.GetColumnName());
					requestItem.SetAttributeValue("aggregatepath#", path);
				}
				string delimitedPath = column.GetExtraInfo(SqlRequestHandlerBase.DelimitedXPathAttribute);
				if (!StringUtil.IsNullOrEmpty(delimitedPath))
				{
					requestItem.SetAttributeValue("delimitedname#", column.GetColumnName());
					requestItem.SetAttributeValue("delimitedpath#", delimitedPath);
				}
			}
			IReadable keys = statementTranslator.GetCriteria().GetKeyIterator();
			while (keys.HasValue())
			{
				FilterCriterion criterion = (FilterCriterion)statementTranslator.GetCriteria().Get((string)keys.GetValueObject());
				// Criteria on columns marked as mirrored are sent as request attributes under the
				// lower-case column name.
				if (criterion.GetColumnInfo() != null && StringUtil.ToBool(criterion.GetColumnInfo().GetExtraInfo(MirrorAttribute), false))
				{
					requestItem.SetAttributeValue(criterion.GetColumnInfo().GetColumnName().ToLower(), criterion.GetValue());
				}
			}
			requestItem.SetAttributeValue("url", url);
			requestItem.SetAttributeValue("repeatelementxpath", repeatElementXPath);
			requestItem.SetAttributeValue("requesttype", requestType);
		}

		//Perform additional actions before the data is parsed from the stream
		public virtual void OnComplete()
		{
		}

		//Perform additional actions when the record is loaded after GetRow call
		public virtual void OnRowStart(DataRow2 row)
		{
		}

		//Empty function for use in children classes who need to implement this function
		public virtual void OnRowData(DataRow2 row)
		{
		}

		public virtual void OnRowEnd(DataRow2 row)
		{
			request.PushResults();
		}
		//Used for parsing the rows from the request
		public virtual void AddRow(DataRow2 row)
		{
			// The reader hands on a copy of the request's work item; the hooks work on the work
			// item itself, which is what OnRowEnd pushes.
			row = request.GetWorkItem();
			RowCount++;
			if (CachedRecord == null)
			{
				CachedRecord = (PropertyMap)row.GetHashtable();
				ProviderHelper.RemapColumnAliases(CachedRecord, schema, InternalNameAttribute);
				ProviderHelper.CollectMappedValues(CachedRecord, schema, requestItem, RowValues, MirrorAttribute);
			}
			ProviderHelper.CopyIndexedValues(CachedRecord, (ObjectList3)row.GetArrayList(), RowValues);
			// Hooks run in the order data, start, end, and OnRowEnd is the step that pushes the
			// row to the output.
			OnRowData(row);
			OnRowStart(row);
			OnRowEnd(row);
		}

		public string GetDescription()
		{
			return null;
		}
	}
}
