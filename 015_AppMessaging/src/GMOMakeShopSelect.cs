namespace App.Messaging
{
	/// <summary>
	/// Paged read that can also walk every page of a subtable, posting display_page again until a
	/// response carries no child paging row.
	/// </summary>
	internal class GMOMakeShopSelect : GetRequestBase
	{
		private ItemList<string> dateColumns = new ItemList<string>();
		private ItemList<string> aggregateColumns = new ItemList<string>();
		private KeyValueMap<string, string> indexedColumns = new KeyValueMap<string, string>();
		private string keyColumn;
		private bool decodeValues = true;
		private int currentPage = 1;
		private bool hasMorePages = false;
		private bool isSubtable;
		internal KeyValueMap<string, FilterCriterion> pagingFields = new KeyValueMap<string, FilterCriterion>();

		public override void PrepareGet(RequestContext3 context)
		{
			base.PrepareGet(context);
			// Values are decoded unless decodevalues is false.
			decodeValues = StringUtil.ToBool(requestItem.GetValue("decodevalues"), true);
			isSubtable = StringUtil.ToBool(requestItem.GetValue("isSubtable"), false);
		}

		public override void Execute()
		{
			base.Execute();
			if (isSubtable)
			{
				// Each pass resets the row state so the first row of the new page rebuilds the
				// column mapping and NormalizeRow's setup.
				while (hasMorePages)
				{
					hasMorePages = false;
					currentPage = currentPage + 1;
					pagingFields.Put("display_page", new FilterCriterion("", string.Concat(currentPage), EvdeFen.Sql.ComparisonType.EQUAL, null));
					requestItem.SetAttributeValue("postdata", BuildQueryString(pagingFields));
					CachedRecord = null;
					RowCount = 0;
					request.CallWithCallback(responder, requestItem, this);
				}
			}
		}

		public override void BuildRequest()
		{
			if (!StringUtil.IsNullOrEmpty(requestItem.GetValue("rows@next")))
			{
				// A non-numeric token falls back to page 1.
				currentPage = StringUtil.ToInt(requestItem.GetValue("rows@next"), 1);
				requestItem.SetAttributeValue("display_page", string.Concat(currentPage));
			}
			repeatElementXPath = requestItem.GetValue("repeatelementxpath");
			statementTranslator.Translate();
			url = statementTranslator.GetUrl();
			pagingFields = statementTranslator.GetCriteria();
			SubmitPost(pagingFields);
		}

		public override void AddRow(DataRow2 row)
		{
			string childPagingRow = row.GetValue("childpagingrow");
			// A row with a positive childpagingrow marks more pages and is not emitted itself.
			if (isSubtable && !StringUtil.IsNullOrEmpty(childPagingRow) && StringUtil.ToInt(childPagingRow, 0) > 0)
			{
				hasMorePages = true;
			}
			else
			{
				base.AddRow(row);
			}
		}

		public override void OnRowData(DataRow2 row)
		{
			// Option item rows are flattened from the first option group that has an item id.
			if (StringUtil.EqualsIgnoreCase(tableName, "productoptionitems"))
			{
				ApplyOptionItems(row);
			}
			if (decodeValues)
			{
				for (int i = 0; i < schema.Count(); i++)
				{
					string name = StringUtil.ToLower(schema.ColumnAt(i).GetColumnName());
					// Only single-valued columns are decoded; repeated values are left as they are.
					if (row.GetCount(name) == 1 && !StringUtil.IsNullOrEmpty(row.GetValue(name)))
					{
						row.SetAttributeValue(name, StringUtil.Unescape(row.GetValue(name)));
					}
				}
			}
			NormalizeRow(row);
		}

		public override void OnRowStart(DataRow2 row)
		{
			// When totalcount exceeds resultcount the next page number is set; for example, on page
			// 2 with 100 > 50, rows@next is "3".
			int totalCount = StringUtil.ToInt(row.GetValue("totalcount"), 0);
			int resultCount = StringUtil.ToInt(row.GetValue("resultcount"), 0);
			if (totalCount > resultCount)
			{
				row.SetAttributeValue("rows@next", string.Concat(currentPage + 1));
			}
		}

		public override void OnRowEnd(DataRow2 row)
		{
			// Rows with an empty key column are dropped.
			if (!StringUtil.IsNullOrEmpty(row.GetValue(keyColumn)))
			{
				request.PushResults();
			}
		}

		private void ApplyOptionItems(DataRow2 row)
		{
			string optionNumber = "";
			if (!StringUtil.IsNullOrEmpty(row.GetValue("option_option_name1_items_item_item_id")))
			{
				optionNumber = "1";
			}
			else if (!StringUtil.IsNullOrEmpty(row.GetValue("option_option_name2_items_item_item_id")))
			{
				optionNumber = "2";
			}
			if (!StringUtil.IsNullOrEmpty(optionNumber))
			{
				string prefix = "option_option_name" + optionNumber + "_items_item_";
				keyColumn = "itemid";
				row.SetAttributeValue("optionnumber", optionNumber);
				row.SetAttributeValue("itemid", row.GetValue(prefix + "item_id"));
				row.SetAttributeValue("itemname", StringUtil.Unescape(row.GetValue(prefix + "item_name")));
				row.SetAttributeValue("default", StringUtil.Unescape(row.GetValue(prefix + "default")));
			}
		}

		private void NormalizeRow(DataRow2 row)
		{
			// Column lists are filled on the first row only; since the row count restarts on each
			// page, a new page appends entries again.
			if (RowCount == 1)
			{
				for (int i = 0; i < schema.Count(); i++)
				{
					EvdeFen.Sql.ColumnInfo column = schema.ColumnAt(i);
					// The first key column with no reference becomes the key, unless option items
					// set one already.
					if (StringUtil.IsNullOrEmpty(keyColumn) && column.GetIsKey() && StringUtil.IsNullOrEmpty(column.GetReference()))
					{
						keyColumn = StringUtil.ToLower(column.GetColumnName());
					}
					if (column.GetDataType() == 6)
					{
						dateColumns.Add(StringUtil.ToLower(column.GetColumnName()));
					}
					if (!StringUtil.IsNullOrEmpty(column.GetExtraInfo(IndexInternalNameKey)))
					{
						indexedColumns.Put(StringUtil.ToLower(column.GetColumnName()), column.GetExtraInfo(IndexInternalNameKey));
					}
					if (!StringUtil.IsNullOrEmpty(column.GetExtraInfo(AggregateAttribute)))
					{
						aggregateColumns.Add(StringUtil.ToLower(column.GetColumnName()));
					}
				}
			}
			foreach (string name in dateColumns)
			{
				string value = row.GetValue(name);
				if (value != null)
				{
					// Date handling: "0" becomes empty, a 10-character value with no slash gets
					// "0000" appended, and anything longer than 10 characters without +09:00 gets
					// it appended. For example, "2020010112" becomes "20200101120000+09:00".
					if (value == "0")
					{
						value = "";
					}
					else if (value.Length == 10 && value.IndexOf('/') < 0)
					{
						value = value + "0000";
					}
					if (value.Length > 10 && !StringUtil.EndsWith(value, JstOffset, false))
					{
						value = value + JstOffset;
					}
					row.SetAttributeValue(name, value);
				}
			}
			// Repeated values of an aggregate column are concatenated with no separator.
			foreach (string name in aggregateColumns)
			{
				TextBuilder builder = new TextBuilder();
				int count = row.GetCount(name);
				for (int i = 0; i < count; i++)
				{
					builder.Append(row.GetValueAt(name, i));
				}
				row.SetAttributeValue(name, builder.ToString());
			}
			IReadable keys = indexedColumns.GetKeys();
			while (keys.HasValue())
			{
				string name = (string)keys.GetValueObject();
				// The index setting has the form "column;index"; a value with no ";" has no second
				// part.
				string[] parts = StringUtil.Split(indexedColumns.Get(name), ";");
				string column = parts[0];
				int index = parts.Length > 1 ? StringUtil.ToInt(parts[1], -1) : -1;
				// Copies the indexed occurrence only when it is non-empty; an unparsable index gives
				// -1 and is skipped.
				if (index > -1 && !StringUtil.IsNullOrEmpty(row.GetValueAt(column, index)))
				{
					row.SetAttributeValue(name, row.GetValueAt(column, index));
				}
			}
		}
	}
}
