 /*
  * On ResetState, hands SelectQueryExpander.SplitColumns a BrandCode column list for each of six
  * product tables, the same six tables that BrandFilterProvider checks.
  */
 using EvdeFen.Sql;
 using App.Messaging;

 namespace App.Messaging
 {
 	internal class BrandColumnRegistry : SelectQueryExpander
 	{
 		public override void ResetState()
 		{
 			// Each table gets its own one-column array, keyed by the lowercase table name.
 			SelectQueryExpander.SplitColumns.A("productcategories", new string[] { "BrandCode"});
 			SelectQueryExpander.SplitColumns.A("productoptionitems", new string[] { "BrandCode"});
			SelectQueryExpander.SplitColumns.A("productselectoptions", new string[] { "BrandCode"});

			SelectQueryExpander.SplitColumns.A("productoptiongroupitems", new string[] { "BrandCode"});
			SelectQueryExpander.SplitColumns.A("productnameoptiongroups", new string[] { "BrandCode"});
			SelectQueryExpander.SplitColumns.A("productmembergroupprices", new string[] { "BrandCode"});
 		}
	}
 }
