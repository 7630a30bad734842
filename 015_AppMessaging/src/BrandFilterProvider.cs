/*
 * Supplies join requirements for filtered data access. Six product tables get a join to products
 * on BrandCode unless a usable brandcode filter is already set, and every other table gets an
 * empty list.
 */
using EvdeFen.Sql;
 using App.Messaging;

 namespace App.Messaging
 {
	 internal class BrandFilterProvider : FilteredDataAccess
	 {
		 public BrandFilterProvider(IDataConnection connection, IDataAccess dataAccess) : base(connection, dataAccess)
		 {
		 }
		 public override ItemList<FilteredDataAccess.JoinRequirement> GetJoinRequirements(string tableName)
		 {
			 var requirements = new ItemList<FilteredDataAccess.JoinRequirement>();

			 // Table names are matched ignoring case.
			 if (StringHelper.EqualsIgnoreCase(tableName, "productselectoptions") || StringHelper.EqualsIgnoreCase(tableName, "productcategories") || StringHelper.EqualsIgnoreCase(tableName, "productoptionitems") || StringHelper.EqualsIgnoreCase(tableName, "productoptiongroupitems") || StringHelper.EqualsIgnoreCase(tableName, "productmembergroupprices") || StringHelper.EqualsIgnoreCase(tableName, "productnameoptiongroups"))
			 {
				 // The join is skipped only when a brandcode filter exists and IsFilterOperator
				 // accepts its comparison; a missing filter or an unaccepted operator adds it.
				 if (this.filters.Get("brandcode") == null || !this.IsFilterOperator(this.filters.Get("brandcode").GetComparison()))
					 requirements.Add(new JoinRequirement("BrandCode", "products", "BrandCode"));
			 }

			 return requirements;
		 }
	 }
 }
