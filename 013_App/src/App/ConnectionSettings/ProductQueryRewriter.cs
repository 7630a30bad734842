/*
 * Registers BrandCode as the required column for the six product tables that
 * BrandFilteredDataAccess also links. The registry is static, so every rewriter instance sees it,
 * and RewriteQuery calls BeforeRewrite on each SELECT.
 */
namespace App.ConnectionSettings
{
	class ProductQueryRewriter : QueryRewriter
	{
		public override void BeforeRewrite()
		{
			QueryRewriter.requiredColumnsByTable.p("productcategories", new string[]
			{
				"BrandCode"
			});
			QueryRewriter.requiredColumnsByTable.p("productoptionitems", new string[]
			{
				"BrandCode"
			});
			QueryRewriter.requiredColumnsByTable.p("productselectoptions", new string[]
			{
				"BrandCode"
			});
			QueryRewriter.requiredColumnsByTable.p("productoptiongroupitems", new string[]
			{
				"BrandCode"
			});
			QueryRewriter.requiredColumnsByTable.p("productnameoptiongroups", new string[]
			{
				"BrandCode"
			});
			QueryRewriter.requiredColumnsByTable.p("productmembergroupprices", new string[]
			{
				"BrandCode"
			});
		}
	}
}
