/*
 * Lists tables for a schema query. Execute applies settings, which configure the connection and
 * set a GET on the root path, then sends the subclass's query with this object as the callback. It
 * then writes one output row per entry. This base adds nothing to Entries, so whatever the list
 * holds when the callback returns is what gets emitted.
 */
namespace App.Messaging
{
	//Base class for retrieving Schema information
	internal abstract class SchemaListRequestBase: MakeShopOAuthConnection, CachedQuery, EventSource
	{
		protected ItemList<SchemaEntry> Entries;
		public abstract void BuildSchemaQuery();
		public abstract void AddRow(DataRow2 row);
		//Initial function for retrieving schema information
		public virtual void Execute(RequestContext3 context)
		{
			ApplySettings(context);
			this.ExecuteQuery();
			EmitSchemaEntries();
		}
		//Initalize variables for retrieving schema information
		public virtual void ApplySettings(RequestContext3 context)
		{
			Configure(context);
			requestType = "get";
			repeatElementXPath = "/";
		}
		public virtual void ExecuteQuery()
		{
			BuildSchemaQuery();
			base.requestItem.SetAttributeValue("url", url);
			base.requestItem.SetAttributeValue("repeatelementxpath", repeatElementXPath);
			base.requestItem.SetAttributeValue("requesttype", requestType);
			request.CallWithCallback((CachedQuery)responder, base.requestItem, this);
		}

		//Handles building and streaming the schema information from the object
		public virtual void EmitSchemaEntries()
		{
			// Each entry yields SchemaName, TableName and Description, followed by every extra
			// value under its own key, and then one PushResults.
			using (ItemEnumerator2<SchemaEntry> entries = Entries.Iterate())
			{
				while (entries.MoveNext())
				{
					SchemaEntry entry = entries.Current;
					request.SetField("SchemaName", entry.GetSchemaName());
					request.SetField("TableName", entry.GetName());
					request.SetField("Description", entry.GetDescription());
					{
						IReadable keys = entry.GetExtraValues().KeyIterator();
						while (keys.HasValue())
						{
							string key = (string)keys.GetValueObject();
							request.SetField(key, (string)entry.GetExtraValues().Get(key));
						}
						request.PushResults();
					}
				}
			}
		}

		public string GetDescription()
		{
			return null;
		}
		/// <summary>
		/// Holds one table's name, description, schema name and extra values. The description and
		/// schema name stay null until set, and the extra map starts empty.
		/// </summary>
		protected sealed class SchemaEntry
		{
			private string name;
			private string description;
			private string schemaName;
			private PropertyMap extraValues = new PropertyMap();
			public SchemaEntry(string value)
			{
				name = value;
			}
			public string GetName()
			{
				return name;
			}
			public void SetName(string value)
			{
				name = value;
			}
			public string GetDescription()
			{
				return description;
			}
			public void SetDescription(string value)
			{
				description = value;
			}
			public string GetSchemaName()
			{
				return schemaName;
			}
			public void SetSchemaName(string value)
			{
				schemaName = value;
			}
			public PropertyMap GetExtraValues()
			{
				return extraValues;
			}
			public void SetExtraValues(PropertyMap value)
			{
				extraValues = value;
			}
		}
		protected SchemaListRequestBase()
		{
			// The list starts empty, so no rows are emitted unless entries are added during the
			// request.
			Entries = new ItemList<SchemaEntry>();
		}
	}
}
