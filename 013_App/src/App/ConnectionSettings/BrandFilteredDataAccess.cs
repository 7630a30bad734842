/*
 * Supplies one join relation for brand filtering. Six product tables are linked through BrandCode
 * to products, unless the query already filters brandcode with an operator that
 * IsFilterableOperator accepts.
 */
namespace App.ConnectionSettings
{
	class BrandFilteredDataAccess : FilteredDataAccess
	{
		public BrandFilteredDataAccess(EvdeFen.Sql.IDataConnection dataConnection, EvdeFen.Sql.IDataAccess dataAccess) : base(dataConnection, dataAccess)
		{
		}

		public override ItemList<FilteredDataAccess.TableColumnRef> GetJoinRelations(string tableName)
		{
			ItemList<FilteredDataAccess.TableColumnRef> relations = new ItemList<FilteredDataAccess.TableColumnRef>();
			// columnFilters was filled by CollectColumnFilters earlier in the same
			// AddSubqueryCondition call. When no relation applies, the list is returned empty
			// rather than null.
			if ((TextMatcher.X(tableName, "productselectoptions") || TextMatcher.X(tableName, "productcategories") || TextMatcher.X(tableName, "productoptionitems") || TextMatcher.X(tableName, "productoptiongroupitems") || TextMatcher.X(tableName, "productmembergroupprices") || TextMatcher.X(tableName, "productnameoptiongroups")) && !(this.columnFilters.j("brandcode") != null && this.IsFilterableOperator(this.columnFilters.j("brandcode").GetComparison())))
			{
				relations.Add(new FilteredDataAccess.TableColumnRef("BrandCode", "products", "BrandCode"));
			}
			ItemList<FilteredDataAccess.TableColumnRef> result = relations;
			return result;
		}
	}
}
