/*
 * Fetches column metadata for one table with a GET request and then outputs one result row per
 * collected field. Execute(context) calls PrepareGet, which configures the connection and sets a
 * GET on the root path, and then Execute. Execute lets the subclass build the request, copies url,
 * repeat path and request type onto the request item, runs the OnBeforeRequest hook and calls the
 * responder. Only after that call returns are the entries then in ColumnFields written out by
 * EmitColumnParameters.
 */
namespace App.Messaging
{
	//Base class for retrieving metadata
	internal abstract class ColumnSchemaRequestBase: MakeShopOAuthConnection, CachedQuery, EventSource, IReadHandler
	{
		public abstract void BuildRequest();
		public abstract void AddRow(DataRow2 row);
		protected ItemList<ColumnSchemaField> ColumnFields;
		public string GetDescription()
		{
			return null;
		}
		public virtual void Execute(RequestContext3 context)
		{
			PrepareGet(context);
			Execute();
		}
		public virtual void PrepareGet(RequestContext3 context)
		{
			Configure(context);
			requestType = "get";
			repeatElementXPath = "/";
		}
		public virtual void Execute()
		{
			BuildRequest();
			requestItem.SetAttributeValue("url", url);
			requestItem.SetAttributeValue("repeatelementxpath", repeatElementXPath);
			requestItem.SetAttributeValue("requesttype", requestType);
			OnBeforeRequest();
			// The call is made with this object as the handler, so returned rows are delivered to
			// its handler methods before EmitColumnParameters runs.
			request.CallWithOutput((CachedQuery)responder, requestItem, this, null);
			EmitColumnParameters();
		}

		public virtual void OnBeforeRequest()
		{
		}
		/// <summary>
		/// Each field becomes one output row: the fixed columns first, then every extra value under
		/// its own key, then PushResults. The internal-name column is filled from the unit, the
		/// filterable column from IsNullable, the filter-name column from the alias and the
		/// aggregate column from the extra path. Booleans are written as True or False by ToString.
		/// </summary>
		public virtual void EmitColumnParameters()
		{
			using (ItemEnumerator2<ColumnSchemaField> fields = ColumnFields.Iterate())
			{
				while (fields.MoveNext())
				{
					ColumnSchemaField field = fields.Current;
					request.SetField("TableName", tableName);
					request.SetField("IsKey", field.GetIsKey().ToString() ?? "");
					request.SetField("ColumnName", field.GetName());
					request.SetField("DataTypeName", field.GetDataType());
					request.SetField(InternalNameAttribute, field.GetUnit());
					request.SetField(FilterableAttribute, field.GetIsNullable().ToString() ?? "");
					request.SetField(SqlRequestHandlerBase.FilterNameAttribute, field.GetAlias());
					request.SetField(SqlRequestHandlerBase.AggregateAttribute, field.GetExtraPath());
					request.SetField("Description", field.GetRemarks());
					request.SetField("Value", field.GetValue());
					{
						IReadable keys = field.GetExtraValues().KeyIterator();
						while (keys.HasValue())
						{
							string key = (string)keys.GetValueObject();
							request.SetField(key, (string)field.GetExtraValues().Get(key));
						}
						request.PushResults();
					}
				}
			}
		}
		protected ColumnSchemaRequestBase()
		{
			// The list starts empty, so a request that adds no fields emits no rows.
			ColumnFields = new ItemList<ColumnSchemaField>();
		}
		//Handles extracting metadata
		protected sealed class ColumnSchemaField
		{
			/// <summary>
			/// Each field starts with an empty extra-value map; AddExtraValue recreates it if
			/// SetExtraValues has set it to null.
			/// </summary>
			private PropertyMap extraValues = new PropertyMap();
			public ColumnSchemaField(string name)
			{
				Name = name;
			}
			/// <summary>
			/// Each constructor sets only the values it takes; the rest keep the field defaults
			/// declared below.
			/// </summary>
			public ColumnSchemaField(bool isKey, string name, string dataType, string unit, bool isNullable, string alias, string remarks)
			{
				IsKeyFlag = isKey;
				Name = name;
				DataType = dataType;
				Unit = unit;
				IsNullable = isNullable;
				Alias = alias;
				Remarks = remarks;
			}
			public ColumnSchemaField(string name, string dataType, string unit, string extraPath, string remarks)
			{
				Name = name;
				DataType = dataType;
				Unit = unit;
				ExtraPath = extraPath;
				Remarks = remarks;
			}
			public ColumnSchemaField(string name, string dataType, string unit, bool isNullable, string alias, string remarks)
			{
				Name = name;
				DataType = dataType;
				Unit = unit;
				IsNullable = isNullable;
				Alias = alias;
				Remarks = remarks;
			}
			public string GetValue()
			{
				return Value;
			}
			public void SetValue(string value)
			{
				Value = value;
			}
			public bool GetIsKey()
			{
				return IsKeyFlag;
			}
			public void SetIsKey(bool value)
			{
				IsKeyFlag = value;
			}
			public string GetName()
			{
				return Name;
			}
			public void SetName(string value)
			{
				Name = value;
			}
			public string GetDataType()
			{
				return DataType;
			}
			public void SetDataType(string value)
			{
				DataType = value;
			}
			public string GetUnit()
			{
				return Unit;
			}
			public void SetUnit(string value)
			{
				Unit = value;
			}
			public bool GetIsNullable()
			{
				return IsNullable;
			}
			public void SetIsNullable(bool value)
			{
				IsNullable = value;
			}
			public string GetAlias()
			{
				return Alias;
			}
			public void SetAlias(string value)
			{
				Alias = value;
			}
			public string GetExtraPath()
			{
				return ExtraPath;
			}
			public void SetExtraPath(string value)
			{
				ExtraPath = value;
			}
			public string GetRemarks()
			{
				return Remarks;
			}
			public void SetRemarks(string value)
			{
				Remarks = value;
			}
			public PropertyMap GetExtraValues()
			{
				return extraValues;
			}
			public void SetExtraValues(PropertyMap value)
			{
				extraValues = value;
			}
			public void AddExtraValue(string key, string value)
			{
				if (extraValues == null)
				{
					extraValues = new PropertyMap();
				}
				extraValues.Put(key, value);
			}
			public bool IsKeyFlag;
			public string Name = "";
			/// <summary>
			/// DataType defaults to string and every other text field to empty, so a field built
			/// from only a name still emits non-null text.
			/// </summary>
			public string DataType = "string";
			public string Unit = "";
			public bool IsNullable;
			public string Alias = "";
			public string ExtraPath = "";
			public string Remarks = "";
			public string Value = "";
		}
	}
}
