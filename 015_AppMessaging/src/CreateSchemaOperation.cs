using System;
using EvdeFen.Sql;

namespace App.Messaging {

	/// <summary> A task that creates a schema file for a given table in the data source. </summary>
	internal class CreateSchemaOperation : CachedQuery {
		/// <summary> The name of the table. </summary>
		public const string TableName = "TableName";
		/// <summary> The full file path and name of the schema to generate. </summary>
		public const string FileName = "FileName";
		/// <summary> Whether to simplify column names or not. Default is to simplify. </summary>
		public const string SimplifyNames = "SimplifyNames";
		
		/// <summary> The name of the op to use for get. </summary>
		public const string GetOp = "GetOp";
		/// <summary> The name of the op to use for post. </summary>
		public const string PostOp = "PostOp";
		/// <summary> The name of the op to use for merge. </summary>
		public const string MergeOp = "MergeOp";
		/// <summary> The name of the op to use for delete. </summary>
		public const string DeleteOp = "DeleteOp";
		/// <summary> The name of the op to use for getdeleted. </summary>
		public const string GetDeletedOp = "GetDeletedOp";
		/// <summary> The prefix in the request for additional schema attributes. </summary>
		public const string AttributePrefix = "rsdattr:";
		
		#region CachedQuery Members

		/// <summary> Returns the info for this task. </summary>
		public string GetDescription() {
			return "<mirorel:info title=\"CreateSchema\" desc=\"Creates a schema file for the specified table.\">\r\n  <input name=\"TableName\"       desc=\"The name of the table.\" required=\"True\"/>\r\n  <input name=\"FileName\"        desc=\"The full file path and name of the schema to generate.\" required=\"True\"/>\r\n  <input name=\"SimplifyNames\"   desc=\"Whether to output simple names for columns or not. Default is to simplify.\">\r\n  <input name=\"GetOp\"           desc=\"The name of the op used for executing a get.\"/>\r\n  <input name=\"PostOp\"          desc=\"The name of the op used for executing an insert.\"/>\r\n  <input name=\"MergeOp\"         desc=\"The name of the op used for executing an update.\"/>\r\n  <input name=\"DeleteOp\"        desc=\"The name of the op used for executing a delete.\"/>\r\n  <input name=\"GetDeletedOp\"    desc=\"The name of the op used for executing a getdeleted.\"/>\r\n  <output name=\"Result\"      desc=\"Returns Success or Failure.\"/>\r\n</mirorel:info>";
		}

		/// <summary> Execute the task. </summary>
		public void Execute(RequestContext3 e) {
			string result = BuildSchema(e);

			StringUtil.WriteFile(e, result, e.GetValue(CreateSchemaOperation.FileName), false);
			e.SetField("result", "success");
			e.PushResults();
		}
		#endregion
		
		private string BuildSchema(RequestContext3 context)
		{
			EvdeFen.Sql.IDataConnection conn = (EvdeFen.Sql.IDataConnection)context.GetContextAttribute("connection");
			string table = context.GetValue(CreateSchemaOperation.TableName);
			
			try {
				conn.SetConnectionProperty("_ignore_generateschemafiles", "true");
			} catch (Exception) {
			}

			EvdeFen.Sql.TableInfo tableInfo = ProviderHelper.GetTableInfoFromRequest(context, table, true);
			EvdeFen.Sql.ColumnInfo[] columnInfo = ProviderHelper.ListColumnsFromConnection(conn, table);

			try {
				conn.SetConnectionProperty("_ignore_generateschemafiles", "false");
			} catch (Exception) {
			}

			// Add in additional xml attributes
			DataRow2 additional_attributes = context.CreateItem();

			foreach (string name in context.GetInputItem().GetNamesWithPrefix(CreateSchemaOperation.AttributePrefix + "*"))
				additional_attributes.SetAttributeValue(name.Substring(CreateSchemaOperation.AttributePrefix.Length), context.GetValue(name));

			bool sn = StringUtil.ToBoolean(context.GetValue(CreateSchemaOperation.SimplifyNames), true);
			string result = ProviderHelper.BuildTableXmlCore(tableInfo, columnInfo, additional_attributes, context.GetValue(CreateSchemaOperation.GetOp), context.GetValue(CreateSchemaOperation.PostOp), context.GetValue(CreateSchemaOperation.MergeOp), context.GetValue(CreateSchemaOperation.DeleteOp), context.GetValue(CreateSchemaOperation.GetDeletedOp), sn);
			return result;
		}
	}
}
