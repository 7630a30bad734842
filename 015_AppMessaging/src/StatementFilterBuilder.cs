/*
 * Turns a parsed SQL statement into an endpoint string plus a map of named filter criteria.
 * TranslateSelect first collects criteria through CollectFilter. BuildQuery then resolves the
 * table's endpoint, and ValidateStatement checks that the required columns have filters. Last, the
 * order specs become a sort_order filter. Column extra info decides which operators are accepted
 * and under which filter names the values are stored.
 */
using System;
 using EvdeFen.Sql;
 
 namespace App.Messaging
 {
 	internal class StatementFilterBuilder : SqlStatementTranslator
 	{
 		#region Private Variables
 
 		/// <summary>
 		/// Starts true, so a statement without criteria counts as valid.
 		/// </summary>
 		private bool criteriaValid = true;
 
 		#endregion
 		
 		#region Public Methods
 
 		public override void TranslateSelect(EvdeFen.Sql.SqlStatement sqlStatement)
 		{
 			
 			if (sqlStatement.GetCriteria() != null)
 			{
 				// Criteria must be collected before BuildQuery, because ValidateStatement looks up
 				// required columns in the filters gathered here.
 				this.criteriaValid = CollectCriteria(sqlStatement.GetCriteria(), new ItemList<FilterCriterion>(), false);
 			}
 
 			this.generatedQuery = this.BuildQuery();
 
 			var orderBy = ((EvdeFen.Sql.SqlSelectStatement)sqlStatement).GetOrderBy();
 			if (orderBy.Size() > 0)
 			{
 				this.ApplySortOrder(orderBy);
 			}
 		}
 		
 		public override void CollectValues()
 		{
 			foreach (SqlColumn column in this.statement.GetColumns())
 			{
 				ColumnDescriptor st = new ColumnDescriptor();

 				// After this call the descriptor's ColumnName holds the column's literal value,
 				// which is normalized below and stored as an EQUAL criterion.
 				ProviderHelper.ApplyValueMetadata((SqlValueExpression)column.GetValueExpr(), (IColumnDescriptor)st);
 				
 				if (st.ColumnName != null)
 				{
 					var colInfo = this.schema.ColumnByName(column.GetColumnName());
 					// Data types 5 and 6 are reformatted as date strings for the column, type 3 is
 					// lowercased, and other values pass through as given.
 					if (colInfo.GetDataType() == 5 || colInfo.GetDataType() == 6)
 						st.ColumnName = MakeShopOAuthConnection.FormatDateString(st.ColumnName, colInfo);
 					else if (colInfo.GetDataType() == 3)
 						st.ColumnName = StringUtil.ToLower(st.ColumnName);
 						
 					this.filters.Put(GetFilterName(colInfo), new FilterCriterion(colInfo.GetColumnName(), st.ColumnName, ComparisonType.EQUAL, colInfo));
 				}
 			}
 		}
 		
 		public override bool CollectFilter(ComparisonType comparison, ColumnDescriptor left, ColumnDescriptor right, bool isColumnComparison)
 		{
 			bool result = true;
 			ColumnInfo column = left.ColumnInfo;
 			string filterName = GetFilterName(column);
 			string value = right.ColumnName;
 			DateValue date = null;
 
 			// Non-select statements accept only '='. Selects take the comma-separated list in
 			// other:filters, which defaults to '=' when it is empty.
 			String[] allowedOperators = StringUtil.Split((this.statementType != EvdeFen.Sql.StatementType.SELECT) ? "=" : StringUtil.DefaultIfEmpty(left.ColumnInfo.GetExtraInfo("other:filters"), "="), ",");
 
 			// Key columns of non-select statements skip the filterable and operator checks. Every
 			// other column must be marked other:filterable and use a listed operator, or the
 			// filter is refused.
 			if ((this.statementType == EvdeFen.Sql.StatementType.SELECT || !column.GetIsKey()))
 			{
 				if (!StringUtil.ParseBool(left.ColumnInfo.GetExtraInfo("other:filterable"), false) || !this.IsSupportedComparison(comparison, allowedOperators))
 				{
 					return false;
 				}
 			}
 
 			if (isColumnComparison)
 			{
 				return false;
 			}
 			
 			// A range filter is written as 'from;to', naming the filter keys for the lower and the
 			// upper bound.
 			string rangeFilters = StringUtil.DefaultIfEmpty(column.GetExtraInfo("other:rangefilters"), "");
 			
 			if (column.GetDataType() == 5 || column.GetDataType() == 6)
 			{
 				if (!StringUtil.IsNullOrEmpty(value))
 					date = MakeShopOAuthConnection.ParseDateString(value);
 				
 				if (rangeFilters.Contains(";"))
 				{
                     var arr = StringUtil.Split(rangeFilters, ";");
                     var fromField = arr[0];
                     var toField = arr[1];
                     // EQUAL sets both bounds to the same date: the lower one here and the upper
                     // one through the final Put.
                     if (comparison == ComparisonType.EQUAL)
 					{
 						filters.Put(fromField, new FilterCriterion(column.GetColumnName(), MakeShopOAuthConnection.FormatDateValue(date, column), comparison, column));
 						filterName = toField;
 					}
                 	else if (comparison == ComparisonType.BIGGER)
 					{
 						filterName = fromField;
 						// For data type 6 a strict bound moves by one second, so '> t' is stored
 						// as from = t + 1s and '< t' as to = t - 1s.
 						if(column.GetDataType() == 6)
 							date.AddSeconds(1); 
 					}
 					else if (comparison == ComparisonType.BIGGER_EQUAL)
 						filterName = fromField;
                 	else if (comparison == ComparisonType.SMALLER)
 					{
 						filterName = toField;
 						if(column.GetDataType() == 6)
 							date.AddSeconds(-1);
 					}
 					else if (comparison == ComparisonType.SMALLER_EQUAL)
 						filterName = toField;
 				}
 			}
 			else if (rangeFilters.Contains(";"))
 			{

                 var arr = StringUtil.Split(rangeFilters, ";");
                 var fromField = arr[0];
                 var toField = arr[1];

                 // For numbers a strict bound moves by one: '> 10' becomes the from filter with
                 // 11, and '< 10' becomes the to filter with 9. A value that does not parse counts
                 // as 0.
                 if (comparison == ComparisonType.EQUAL)
 				{
 					filters.Put(fromField, new FilterCriterion(fromField, value, comparison, column));
 					filterName = toField;
 				}
                 else if (comparison == ComparisonType.BIGGER)
 				{
 					filterName = fromField;
 					value = (StringUtil.ParseInt(value, 0) + 1).ToString();
 				}
 				else if (comparison == ComparisonType.BIGGER_EQUAL)
 					filterName = fromField;
                 else if (comparison == ComparisonType.SMALLER)
 				{
 					filterName = toField;
 					value = (StringUtil.ParseInt(value, 0) - 1).ToString();
 				}
 				else if (comparison == ComparisonType.SMALLER_EQUAL)
 					filterName = toField;
 			}
 			else if (column.GetDataType() == 3)
 				value = StringUtil.ToLower(value);
 			
 			if (date != null)
 				value = MakeShopOAuthConnection.FormatDateValue(date, column);

			// The result stays true here, so only the early returns report a refused filter.
			this.filters.Put(filterName, new FilterCriterion(column.GetColumnName(), value, comparison, column));
 			return result;
 		}
 
 		public override string BuildQuery()
 		{
 			string resolved = this.ResolveTableStatement(ProviderHelper.StatementTypeName(this.statementType));
 			this.ValidateStatement(resolved);
 			return resolved;
 		}
 		
 		public override bool ApplySorting()
 		{
 			return ApplySortOrder(((EvdeFen.Sql.SqlSelectStatement)statement).GetOrderBy());
 		}
 
 		/// <summary>
 		/// Only the first order spec whose column defines other:orders is used. Its value list is
 		/// 'first;second', and an order value of 0 picks the first entry while any other value
 		/// picks the second.
 		/// </summary>
 		public bool ApplySortOrder(SqlCollection<SqlOrderSpec> orderBy)
 		{
 			bool applied = true;
 
 			bool found = false;
 
 			for (int i = 0; i < orderBy.Size(); ++i)
 			{
 				applied = false;
 				if (!found)
 				{
 					SqlOrderSpec orderSpec = orderBy.Get(i);
 
 					string columnName = orderSpec.GetResolvedColumnName();
 					string orders = schema.ColumnByName(columnName).GetExtraInfo("other:orders");
 
 					if (!StringUtil.IsNullOrEmpty(orders))
 					{
 						string[] orderValues = StringUtil.Split(orders, ";");
 						string sortOrder = (int)orderSpec.GetOrder() == 0 ? orderValues[0] : orderValues[1];
 						this.filters.Put("sort_order", new FilterCriterion("sort_order", sortOrder, ComparisonType.EQUAL, (ColumnInfo)null));
 						found = true;
 						applied = true;
 					}
 				}
 			}
 			return applied;
 		}
 
 		#endregion

 		#region Helper Methods
 
 		private void ValidateStatement(string resolvedStatement)
 		{
 			// The SELECT endpoint of the orders table always gets cmd=get. When none of start, end
 			// or ordernum is filtered, a start date six months before now is also added on the
 			// Date column.
 			if (StringUtil.EqualsIgnoreCase(resolvedStatement, TableRegistry.TableSettings.Get("orders").Get("SELECT")))
 			{
 				filters.Put("cmd", new FilterCriterion("cmd", "get", ComparisonType.EQUAL, (ColumnInfo)null));
 				if(!filters.ContainsKey("start") && !filters.ContainsKey("end") && !filters.ContainsKey("ordernum"))
 				{
 					ColumnInfo dateInfo = schema.ColumnByName("Date");
 					DateValue date = DateValue.Now();
 					date.AddMonths(-6);
 					filters.Put("start", new FilterCriterion("Date", MakeShopOAuthConnection.FormatDateValue(date, dateInfo), ComparisonType.EQUAL, dateInfo));
 				}
 			}

 			// Endpoints listed in requiredColumnsByEndpoint need a filter on each named column.
 			// Missing columns are collected as, for example, '[START], [END]' and reported in one
 			// exception.
 			ItemList<string> array = TableRegistry.requiredColumnsByEndpoint.Get(resolvedStatement);
 			if (array != null)
 			{
 				TextBuilder sb = new TextBuilder();
 				for (int i = 0; i < array.Size(); i++)
 				{
 					string colName = array.Get(i);
 					if (!HasFilterForColumn(colName))
 					{
 						if (sb.Length > 0)
 						{
 							sb.Append(", ");
 						}
 						sb.Append("[" + colName.ToUpper() + "]");
 					}
 				}

 				if (sb.Length > 0)
 				{
 					throw ErrorMessages5.CreateError("Invalid Statement", "'{0}' columns are required for this statement, or the comparison operator specified is not supported.", sb.ToString());
 				}
 			}
 		}
 		
 		/// <summary>
 		/// Matches on the criterion's column name, ignoring case, not on the filter key.
 		/// </summary>
 		private bool HasFilterForColumn(string columnName)
 		{
 			IReadable keys = filters.GetKeys();
 			while (keys.HasValue())
 			{
 				string key = (string)keys.GetValueObject();
 				if (StringUtil.EqualsIgnoreCase(filters.Get(key).GetColumnName(), columnName))
 					return true;
 			}
 			return false;
 		}

		private bool IsSupportedComparison(ComparisonType comparison, string[] operators)

		 {

			 // Operator tokens are compared exactly, except '<=', which ignores case; an empty
			 // array accepts nothing.
			 for (int i = 0; i < operators.Length; i++)
 			{
 				string op = operators[i];
 
 				if (comparison == ComparisonType.EQUAL && op.Equals("="))
 					return true;
 					
 				if (comparison == ComparisonType.LIKE && op.Equals("LIKE"))
 					return true;

 				if (comparison == ComparisonType.BIGGER && op.Equals(">"))
 					return true;
 					
 				if (comparison == ComparisonType.BIGGER_EQUAL && op.Equals(">="))
 					return true;
 					
 				if (comparison == ComparisonType.SMALLER_EQUAL && StringHelper.EqualsIgnoreCase(op, "<="))
 					return true;
 					
 				if (comparison == ComparisonType.SMALLER && op.Equals("<"))
 					return true;
 					
 				if (comparison == ComparisonType.IN && op.Equals("IN"))
 					return true;
 					
 				if (comparison == ComparisonType.IS && op.Equals("IS"))
 					return true;
 					
 				if (comparison == ComparisonType.IS_NOT && op.Equals("IS_NOT"))
 					return true;
 			}
 			return false;
 		}

		public string ResolveTableStatement(string statementName)
 		{
 			// The table name is lowercased before the lookup, and an unknown table throws before
 			// any endpoint is read.
 			if (!TableRegistry.TableSettings.ContainsKey(StringUtil.ToLower(this.tableName)))
 			{
 				throw ErrorMessages5.CreateError("", "Unable to retrieve columns for table [{0}].", this.tableName);
 			}
 
 			string str = TableRegistry.GetEndpoint(this.tableName, statementName);
 
 			if (StringUtil.IsNullOrEmpty(str))
 			{
 				throw ErrorMessages4.CreateWithArgs("500", "'{0}' is not supported by this table", new object[] { statementName });
 			}
 			
 			return str;
 		}
 		
 		public bool IsCriteriaValid()
 		{
 			return this.criteriaValid;
 		}
 
 		/// <summary>
 		/// Filter names come from other:filtername, then other:internalname, then the lowercased
 		/// column name, so a column BrandCode with neither entry is filed under 'brandcode'.
 		/// </summary>
 		public static string GetFilterName(ColumnInfo column)
 		{
 			if (!StringUtil.IsNullOrEmpty(column.GetExtraInfo("other:filtername")))
 				return column.GetExtraInfo("other:filtername");
 				
 			if (!StringUtil.IsNullOrEmpty(column.GetExtraInfo("other:internalname")))
 				return column.GetExtraInfo("other:internalname");
 
 			return StringUtil.ToLower(column.GetColumnName());
 		}
		 
		 #endregion
 	}
 }
