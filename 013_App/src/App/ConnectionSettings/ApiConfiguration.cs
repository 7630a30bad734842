using System.Runtime.CompilerServices;

namespace App.ConnectionSettings
{
	/// <summary>
	/// Static endpoint tables shared by every connection, filled once on first use.
	/// </summary>
	class ApiConfiguration
	{
		public static KeyValueMap<string, KeyValueMap<string, string>> endpoints;

		public static KeyValueMap<string, string> operationEndpoints;

		public static KeyValueMap<string, string> accessCodeEndpoints;

		public static KeyValueMap<string, ItemList<string>> requiredColumnsByEndpoint;

		private static object syncRoot = new object();

		public static void Initialize()
		{
			// Checked without the lock, then filled under the lock. It is not checked again
			// inside, so two threads that both saw null will each rebuild it.
			if (ApiConfiguration.endpoints == null)
			{
				object lockObject;
				System.Threading.Monitor.Enter(lockObject = ApiConfiguration.syncRoot);
				try
				{
					ApiConfiguration.InitializeAccessCodes();
					ApiConfiguration.InitializeRequiredColumns();
					// endpoints is assigned after the other maps, so those already exist when it
					// becomes non-null.
					ApiConfiguration.endpoints = new KeyValueMap<string, KeyValueMap<string, string>>();
					KeyValueMap<string, string> tableEndpoints = new KeyValueMap<string, string>();
					tableEndpoints.p("SELECT", "member/search/");
					tableEndpoints.p("INSERT", "member/entry/");
					tableEndpoints.p("UPDATE", "member/modify/");
					tableEndpoints.p("DELETE", "member/delete/");
					tableEndpoints.p("ACCESSSCODE", "membersaccesscode");
					ApiConfiguration.endpoints.p("members", tableEndpoints);
					tableEndpoints = new KeyValueMap<string, string>();
					tableEndpoints.p("SELECT", "orderinfo/");
					tableEndpoints.p("ACCESSSCODE", "ordersaccesscode");
					ApiConfiguration.endpoints.p("orders", tableEndpoints);
					// All order sub-tables share one endpoint map, so changing it changes every
					// one of them.
					ApiConfiguration.endpoints.p("orderdeliveries", tableEndpoints);
					ApiConfiguration.endpoints.p("orderdeliverycarriages", tableEndpoints);
					ApiConfiguration.endpoints.p("orderdeliverynotes", tableEndpoints);
					ApiConfiguration.endpoints.p("orderdeliverylineitems", tableEndpoints);
					ApiConfiguration.endpoints.p("ordernotes", tableEndpoints);
					ApiConfiguration.endpoints.p("orderlineitems", tableEndpoints);
					tableEndpoints = new KeyValueMap<string, string>();
					tableEndpoints.p("SELECT", "product/search/");
					tableEndpoints.p("ACCESSSCODE", "productsaccesscode");
					ApiConfiguration.endpoints.p("products", tableEndpoints);
					// Likewise all product sub-tables share the products map.
					ApiConfiguration.endpoints.p("productcategories", tableEndpoints);
					ApiConfiguration.endpoints.p("productoptionitems", tableEndpoints);
					ApiConfiguration.endpoints.p("productmembergroupprices", tableEndpoints);
					ApiConfiguration.endpoints.p("productselectoptions", tableEndpoints);
					ApiConfiguration.endpoints.p("productoptiongroupitems", tableEndpoints);
					ApiConfiguration.endpoints.p("productnameoptiongroups", tableEndpoints);
					ApiConfiguration.operationEndpoints = new KeyValueMap<string, string>();
					ApiConfiguration.operationEndpoints.p("productuploadoperations", "webftp/");
					ApiConfiguration.operationEndpoints.p("memberauthenticationconfirm", "member/confirm/");
					ApiConfiguration.operationEndpoints.p("orderstatuschange", "orderinfo/");
					ApiConfiguration.operationEndpoints.p("deliverystatuschange", "orderinfo/");
				}
				finally
				{
					System.Threading.Monitor.Exit(lockObject);
				}
			}
		}

		public static string GetEndpoint(string tableName, string operation)
		{
			tableName = StringHelper.bD(tableName);
			string result;
			if (ApiConfiguration.endpoints.ContainsKey(tableName) && ApiConfiguration.endpoints.j(tableName).ContainsKey(operation))
			{
				result = ApiConfiguration.endpoints.j(tableName).j(operation);
			}
			else
			{
				result = null;
			}
			return result;
		}

		private static void InitializeRequiredColumns()
		{
			// Only member entry has required columns; every other endpoint skips the check.
			ApiConfiguration.requiredColumnsByEndpoint = new KeyValueMap<string, ItemList<string>>();
			ItemList<string> columns = new ItemList<string>();
			columns.Add("memberid");
			columns.Add("membername");
			columns.Add("membernamekana");
			columns.Add("memberpassword");
			columns.Add("email");
			columns.Add("homepost");
			columns.Add("homephone");
			columns.Add("homeaddress1");
			columns.Add("homeprefecture");
			columns.Add("homeprefecturecode");
			ApiConfiguration.requiredColumnsByEndpoint.p("member/entry/", columns);
		}

		private static void InitializeAccessCodes()
		{
			ApiConfiguration.accessCodeEndpoints = new KeyValueMap<string, string>();
			ApiConfiguration.accessCodeEndpoints.p("ordersaccesscode", "");
			ApiConfiguration.accessCodeEndpoints.p("membersaccesscode", "member/auth/");
			ApiConfiguration.accessCodeEndpoints.p("productsaccesscode", "product/auth/");
		}
	}
}
