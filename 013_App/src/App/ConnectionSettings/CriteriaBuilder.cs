/*
 * Turns a parsed SQL statement into named request parameters for an API endpoint. BuildSelect
 * feeds the WHERE criteria to BuildCriteria, resolves the endpoint with BuildSql, and then maps
 * ORDER BY to a sort_order parameter. Each column's extra info drives the mapping: whether it is
 * filterable, which operators it allows, its parameter name and any paired range parameters.
 * ValidateRequiredColumns rejects a statement that lacks parameters its endpoint needs, and
 * criteriaSupported carries the criteria outcome back through BuildInsert.
 */
using System;

namespace App.ConnectionSettings
{
	class CriteriaBuilder : SqlStatementBuilderBase
	{
		/// <summary>
		/// Stays true when the statement has no criteria.
		/// </summary>
		private bool criteriaSupported = true;

		public CriteriaBuilder()
		{
		}

		public override void BuildSelect(EvdeFen.Sql.SqlStatement sqlStatement)
		{

			if (sqlStatement.GetCriteria() != null)
			{
				// Filters must be stored before BuildSql runs, because ValidateRequiredColumns
				// checks the parameters gathered so far.
				criteriaSupported = BuildCriteria((EvdeFen.Sql.SqlExpression)sqlStatement.GetCriteria(), new ItemList<QueryFilterCondition>(), false);
			}
			sql = BuildSql();
			// The cast expects a select statement. Ordering runs after validation, so sort_order
			// never counts toward the required columns.
			EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlOrderSpec> orderBy = ((EvdeFen.Sql.SqlSelectStatement)sqlStatement).GetOrderBy();
			if (orderBy.Size() > 0)
			{
				ApplyOrdering(orderBy);
			}

		}

		/// <summary>
		/// Adds an equality parameter for every statement column whose value expression yields a
		/// non-null value. It normalises the value by column type first and ignores the filterable
		/// and operator settings that AddFilter applies.
		/// </summary>
		public override void CollectColumnValues()
		{
			foreach (EvdeFen.Sql.SqlColumn column in statement.GetColumns())
			{
				ValueHolder holder = new ValueHolder();
				SqlHelper.V((EvdeFen.Sql.SqlValueExpression)column.GetValueExpr(), holder);
				if (holder.g != null)
				{
					EvdeFen.Sql.ColumnInfo info = Accessor.p(column.GetColumnName());
					if (info.GetDataType() == 5 || info.GetDataType() == 6)
					{
						holder.g = FilterValueFormatter.n(holder.g, info);
					}
					else if (info.GetDataType() == 3)
					{
						holder.g = StringHelper.bD(holder.g);
					}

					Parameters.p(GetFilterName(info), new QueryFilterCondition(info.GetColumnName(), holder.g, EvdeFen.Sql.ComparisonType.EQUAL, info));
				}
			}
		}

		/// <summary>
		/// Stores one parameter and returns true when the comparison is accepted, and returns false
		/// otherwise.
		/// </summary>
		public override bool AddFilter(EvdeFen.Sql.ComparisonType comparison, ValueHolder column, ValueHolder value, bool negated)
		{
			bool result = true;
			EvdeFen.Sql.ColumnInfo info = column.x;
			string filterName = GetFilterName(info);
			string filterValue = value.g;
			DateValue date = null;
			// Outside SELECT the only allowed operator is '='; in a SELECT the list comes from the
			// column's 'other:filters' extra info.
			string filters = (statementType != EvdeFen.Sql.StatementType.SELECT) ? "=" : StringHelper.tO(column.x.GetExtraInfo("other:filters"), "=");
			string[] allowedOperators = StringHelper.ts(filters, ",");
			// Key columns of non-SELECT statements skip both the filterable flag and the operator
			// list.
			bool isKeyFilter = (statementType != EvdeFen.Sql.StatementType.SELECT && info.GetIsKey());
			if (isKeyFilter || (StringHelper.tr(column.x.GetExtraInfo("other:filterable"), false) && IsOperatorAllowed(comparison, allowedOperators)))
			{
				// A negated comparison never produces a parameter and falls through to return
				// false.
				if (!negated)
				{
					// A value containing ';' is treated as a lower/upper pair of parameter names,
					// and only the first two parts are read.
					string rangeFilters = StringHelper.tO(info.GetExtraInfo("other:rangefilters"), "");
					if (info.GetDataType() == 5 || info.GetDataType() == 6)
					{
						// Types 5 and 6 are parsed into a DateValue unless the text is blank.
						if (!StringHelper.bw(filterValue))
						{
							date = FilterValueFormatter.n(filterValue);
						}
						if (rangeFilters.Contains(";"))
						{
							string[] rangeParts = StringHelper.ts(rangeFilters, ";");
							string lowerName = rangeParts[0];
							string upperName = rangeParts[1];
							// Equality fills both bounds: the lower name is stored here, and the
							// upper name by the shared store below.
							if (comparison == EvdeFen.Sql.ComparisonType.EQUAL)
							{
								Parameters.p(lowerName, new QueryFilterCondition(info.GetColumnName(), FilterValueFormatter.g(date, info), comparison, info));
								filterName = upperName;
							}
							else if (comparison == EvdeFen.Sql.ComparisonType.BIGGER)
							{
								// A strict '>' targets the lower bound. For type 6 the date is
								// adjusted through w(1) before formatting, and '<' uses w(-1)
								// instead.
								filterName = lowerName;
								if (info.GetDataType() == 6)
								{
									date.w(1);
								}
							}
							else if (comparison == EvdeFen.Sql.ComparisonType.BIGGER_EQUAL)
							{
								filterName = lowerName;
							}
							else if (comparison == EvdeFen.Sql.ComparisonType.SMALLER)
							{
								filterName = upperName;
								if (info.GetDataType() == 6)
								{
									date.w(-1);
								}
							}
							else if (comparison == EvdeFen.Sql.ComparisonType.SMALLER_EQUAL)
							{
								filterName = upperName;
							}
						}
					}
					else if (rangeFilters.Contains(";"))
					{
						string[] rangeParts = StringHelper.ts(rangeFilters, ";");
						string lowerName = rangeParts[0];
						string upperName = rangeParts[1];
						if (comparison == EvdeFen.Sql.ComparisonType.EQUAL)
						{
							Parameters.p(lowerName, new QueryFilterCondition(lowerName, filterValue, comparison, info));
							filterName = upperName;
						}
						else if (comparison == EvdeFen.Sql.ComparisonType.BIGGER)
						{
							filterName = lowerName;
							// '>' stores one more than StringHelper.tK's result under the lower
							// name, and '<' stores one less under the upper name, so strict bounds
							// are sent as inclusive ones.
							filterValue = (StringHelper.tK(filterValue, 0) + 1).ToString();
						}
						else if (comparison == EvdeFen.Sql.ComparisonType.BIGGER_EQUAL)
						{
							filterName = lowerName;
						}
						else if (comparison == EvdeFen.Sql.ComparisonType.SMALLER)
						{
							filterName = upperName;
							filterValue = (StringHelper.tK(filterValue, 0) - 1).ToString();
						}
						else if (comparison == EvdeFen.Sql.ComparisonType.SMALLER_EQUAL)
						{
							filterName = upperName;
						}
					}
					else if (info.GetDataType() == 3)
					{
						filterValue = StringHelper.bD(filterValue);
					}

					// A parsed date is formatted back with the column info and replaces the raw
					// text.
					if (date != null)
					{
						filterValue = FilterValueFormatter.g(date, info);
					}
					// The condition keeps the column name even when it is stored under a range or
					// filter name, because HasParameterForField matches on that field name.
					Parameters.p(filterName, new QueryFilterCondition(info.GetColumnName(), filterValue, comparison, info));
					return result;
				}
			}
			return false;
		}

		/// <summary>
		/// Resolves the endpoint for the current statement type, then validates the parameters
		/// collected so far against it.
		/// </summary>
		public override string BuildSql()
		{
			string endpoint = ResolveColumn(SqlHelper.kk(statementType));
			ValidateRequiredColumns(endpoint);
			return endpoint;
		}

		/// <summary>
		/// Only the first ORDER BY column that has 'other:orders' sets sort_order: its first part
		/// is used for ascending, the second for anything else. Because applied is reset on every
		/// pass, the result is true only when there are no specs or when the last spec set the
		/// sort.
		/// </summary>
		public bool ApplyOrdering(EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlOrderSpec> orderSpecs)
		{
			bool applied = true;
			bool sortSet = false;
			for (int index = 0; index < orderSpecs.Size(); index++)
			{
				applied = false;
				if (!sortSet)
				{
					EvdeFen.Sql.SqlOrderSpec orderSpec = orderSpecs.Get(index);
					string columnName = orderSpec.GetResolvedColumnName();
					EvdeFen.Sql.ColumnInfo info = Accessor.p(columnName);
					string orders = info.GetExtraInfo("other:orders");
					if (!StringHelper.bw(orders))
					{
						string[] orderValues = StringHelper.ts(orders, ";");
						EvdeFen.Sql.SortOrder order = orderSpec.GetOrder();
						string sortValue = (order == EvdeFen.Sql.SortOrder.Asc) ? orderValues[0] : orderValues[1];
						Parameters.p("sort_order", new QueryFilterCondition("sort_order", sortValue, EvdeFen.Sql.ComparisonType.EQUAL, null));
						sortSet = true;
						applied = true;
					}
				}
			}
			return applied;
		}

		private void ValidateRequiredColumns(string endpoint)
		{
			// The orders SELECT endpoint always gets cmd=get. If none of start, end or ordernum is
			// present, it also gets a start parameter built from DateValue.Y() adjusted by m(-6).
			if (StringHelper.tH(endpoint, ApiConfiguration.endpoints.j("orders").j("SELECT")))
			{
				Parameters.p("cmd", new QueryFilterCondition("cmd", "get", EvdeFen.Sql.ComparisonType.EQUAL, null));
				if (!Parameters.ContainsKey("start") && !Parameters.ContainsKey("end") && !Parameters.ContainsKey("ordernum"))
				{
					EvdeFen.Sql.ColumnInfo dateColumn = Accessor.p("Date");
					DateValue startDate = DateValue.Y();
					startDate.m(-6);
					// This default carries the field name "Date", so a required Date column is
					// then satisfied.
					Parameters.p("start", new QueryFilterCondition("Date", FilterValueFormatter.g(startDate, dateColumn), EvdeFen.Sql.ComparisonType.EQUAL, dateColumn));
				}
			}
			ItemList<string> requiredColumns = ApiConfiguration.requiredColumnsByEndpoint.j(endpoint);
			if (requiredColumns != null)
			{
				MessageBuilder missing = new MessageBuilder();
				// Missing columns are collected as upper-cased bracketed names joined by ", ", for
				// example "[DATE], [ORDERNUM]", and are thrown together in one error.
				for (int index = 0; index < requiredColumns.T(); index++)
				{
					string requiredColumn = requiredColumns.bW(index);
					if (!HasParameterForField(requiredColumn))
					{
						if (missing.T() > 0)
						{
							missing.NC(", ");
						}
						missing.NC("[" + requiredColumn.ToUpper() + "]");
					}
				}
				if (missing.T() > 0)
				{
					throw ErrorMessages.BuildError("Invalid Statement", "'{0}' columns are required for this statement, or the comparison operator specified is not supported.", new object[1]
					{
						missing.ToString()
					});
				}

			}
		}

		/// <summary>
		/// Compares the field name stored in every parameter, not the parameter key, using
		/// StringHelper.tH.
		/// </summary>
		private bool HasParameterForField(string field)
		{
			KeyEnumerator keys = Parameters.u();
			while (keys.NP())
			{
				string key = (string)keys.UZ();
				string fieldName = Parameters.j(key).GetFieldName();
				if (StringHelper.tH(fieldName, field))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Each comparison matches one token: =, LIKE, &gt;, &gt;=, &lt;=, &lt;, IN, IS or IS_NOT.
		/// Only '&lt;=' goes through TextMatcher.X; the others use exact Equals.
		/// </summary>
		private bool IsOperatorAllowed(EvdeFen.Sql.ComparisonType comparison, string[] allowedOperators)
		{
			for (int index = 0; index < allowedOperators.Length; index++)
			{
				string op = allowedOperators[index];
				if ((comparison == EvdeFen.Sql.ComparisonType.EQUAL && op.Equals("=")) || (comparison == EvdeFen.Sql.ComparisonType.LIKE && op.Equals("LIKE")) || (comparison == EvdeFen.Sql.ComparisonType.BIGGER && op.Equals(">")) || (comparison == EvdeFen.Sql.ComparisonType.BIGGER_EQUAL && op.Equals(">=")) || (comparison == EvdeFen.Sql.ComparisonType.SMALLER_EQUAL && TextMatcher.X(op, "<=")) || (comparison == EvdeFen.Sql.ComparisonType.SMALLER && op.Equals("<")) || (comparison == EvdeFen.Sql.ComparisonType.IN && op.Equals("IN")) || (comparison == EvdeFen.Sql.ComparisonType.IS && op.Equals("IS")) || (comparison == EvdeFen.Sql.ComparisonType.IS_NOT && op.Equals("IS_NOT")))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Throws when the table, passed through StringHelper.bD, has no endpoint entry, or when
		/// GetEndpoint gives a blank endpoint for this operation.
		/// </summary>
		public string ResolveColumn(string operation)
		{
			if (!ApiConfiguration.endpoints.ContainsKey(StringHelper.bD(TableName)))
			{
				throw ErrorMessages.BuildError("", "Unable to retrieve columns for table [{0}].", new object[1]
				{
					TableName
				});
			}
			string endpoint = ApiConfiguration.GetEndpoint(TableName, operation);
			if (!StringHelper.bw(endpoint))
			{
				return endpoint;
			}
			throw ErrorFactory.BuildError("500", "'{0}' is not supported by this table", new string[1]
			{
				operation
			});
		}

		/// <summary>
		/// Reports only the criteria outcome recorded by BuildSelect.
		/// </summary>
		public bool BuildInsert()
		{
			return criteriaSupported;
		}

		/// <summary>
		/// The parameter name is chosen in order: 'other:filtername', then 'other:internalname',
		/// then the column name passed through StringHelper.bD.
		/// </summary>
		public static string GetFilterName(EvdeFen.Sql.ColumnInfo info)
		{
			if (!StringHelper.bw(info.GetExtraInfo("other:filtername")))
			{
				return info.GetExtraInfo("other:filtername");
			}
			if (!StringHelper.bw(info.GetExtraInfo("other:internalname")))
			{
				return info.GetExtraInfo("other:internalname");
			}
			string columnName = info.GetColumnName();
			return StringHelper.bD(columnName);
		}
	}
}
