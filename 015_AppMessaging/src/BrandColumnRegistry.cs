 /*
  * Registers BrandCode as the split column for six product tables in the shared
  * SelectQueryExpander.SplitColumns map whenever the expander's state is reset.
  */
 using EvdeFen.Sql;
 using App.Messaging;

 namespace App.Messaging
 {
 	internal class BrandColumnRegistry : SelectQueryExpander
 	{
 		public override void ResetState()
 		{
 			// Keys are lowercase table names, each mapped to a one-element column array.
 			SelectQueryExpander.SplitColumns.Put("productcategories", new string[] { "BrandCode"});
 			SelectQueryExpander.SplitColumns.Put("productoptionitems", new string[] { "BrandCode"});
			SelectQueryExpander.SplitColumns.Put("productselectoptions", new string[] { "BrandCode"});

			SelectQueryExpander.SplitColumns.Put("productoptiongroupitems", new string[] { "BrandCode"});
			SelectQueryExpander.SplitColumns.Put("productnameoptiongroups", new string[] { "BrandCode"});
			SelectQueryExpander.SplitColumns.Put("productmembergroupprices", new string[] { "BrandCode"});
 		}
	}
 }
