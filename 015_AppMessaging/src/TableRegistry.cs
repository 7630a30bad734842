using System.Runtime.CompilerServices;
using EvdeFen.Sql;

namespace App.Messaging
{
	/// <summary>
	/// Static endpoint tables shared by every connection, filled once on first use.
	/// </summary>
	class TableRegistry
	{
		public static volatile KeyValueMap<string, KeyValueMap<string, string>> TableSettings;

		public static KeyValueMap<string, string> Endpoints;

		public static KeyValueMap<string, string> AccessCodeMap;

		public static KeyValueMap<string, ItemList<string>> requiredColumnsByEndpoint;

		private static object syncRoot = new object();

		public static void Initialize()
		{
			// Checked without the lock, then again under it, so only the first thread fills the maps.
			if (TableRegistry.TableSettings == null)
			{
				object lockObject;
				System.Threading.Monitor.Enter(lockObject = TableRegistry.syncRoot);
				try
				{
					if (TableRegistry.TableSettings != null)
					{
						return;
					}
					TableRegistry.InitializeAccessCodes();
					TableRegistry.InitializeRequiredColumns();
					// TableSettings is filled aside and assigned last, so the other maps already exist
					// and it is complete when it becomes non-null.
					KeyValueMap<string, KeyValueMap<string, string>> tableSettings = new KeyValueMap<string, KeyValueMap<string, string>>();
					KeyValueMap<string, string> tableEndpoints = new KeyValueMap<string, string>();
					tableEndpoints.Put("SELECT", "member/search/");
					tableEndpoints.Put("INSERT", "member/entry/");
					tableEndpoints.Put("UPDATE", "member/modify/");
					tableEndpoints.Put("DELETE", "member/delete/");
					tableEndpoints.Put("ACCESSSCODE", "membersaccesscode");
					tableSettings.Put("members", tableEndpoints);
					tableEndpoints = new KeyValueMap<string, string>();
					tableEndpoints.Put("SELECT", "orderinfo/");
					tableEndpoints.Put("ACCESSSCODE", "ordersaccesscode");
					tableSettings.Put("orders", tableEndpoints);
					// All order sub-tables share one endpoint map, so changing it changes every
					// one of them.
					tableSettings.Put("orderdeliveries", tableEndpoints);
					tableSettings.Put("orderdeliverycarriages", tableEndpoints);
					tableSettings.Put("orderdeliverynotes", tableEndpoints);
					tableSettings.Put("orderdeliverylineitems", tableEndpoints);
					tableSettings.Put("ordernotes", tableEndpoints);
					tableSettings.Put("orderlineitems", tableEndpoints);
					tableEndpoints = new KeyValueMap<string, string>();
					tableEndpoints.Put("SELECT", "product/search/");
					tableEndpoints.Put("ACCESSSCODE", "productsaccesscode");
					tableSettings.Put("products", tableEndpoints);
					// Likewise all product sub-tables share the products map.
					tableSettings.Put("productcategories", tableEndpoints);
					tableSettings.Put("productoptionitems", tableEndpoints);
					tableSettings.Put("productmembergroupprices", tableEndpoints);
					tableSettings.Put("productselectoptions", tableEndpoints);
					tableSettings.Put("productoptiongroupitems", tableEndpoints);
					tableSettings.Put("productnameoptiongroups", tableEndpoints);
					TableRegistry.Endpoints = new KeyValueMap<string, string>();
					TableRegistry.Endpoints.Put("productuploadoperations", "webftp/");
					TableRegistry.Endpoints.Put("memberauthenticationconfirm", "member/confirm/");
					TableRegistry.Endpoints.Put("orderstatuschange", "orderinfo/");
					TableRegistry.Endpoints.Put("deliverystatuschange", "orderinfo/");
					TableRegistry.TableSettings = tableSettings;
				}
				finally
				{
					System.Threading.Monitor.Exit(lockObject);
				}
			}
		}

		public static string GetEndpoint(string tableName, string operation)
		{
			tableName = StringUtil.ToLower(tableName);
			string result;
			if (TableRegistry.TableSettings.ContainsKey(tableName) && TableRegistry.TableSettings.Get(tableName).ContainsKey(operation))
			{
				result = TableRegistry.TableSettings.Get(tableName).Get(operation);
			}
			else
			{
				result = null;
			}
			return result;
		}

		public static void CheckUserConfigErrors()
		{
			Initialize();
		}

		/// <summary>
		/// The API base url every endpoint above is appended to. The BaseURL setting (given in the
		/// Other connection property, e.g. Other="BaseURL=http://127.0.0.1:8089/api/") points it
		/// elsewhere; without it the shop's own address is used.
		/// </summary>
		public static string GetBaseUrl(IDataConnection connection)
		{
			string baseUrl = connection == null ? null : connection.GetConnectionProperty("BaseURL");
			return StringUtil.IsNullOrEmpty(baseUrl) ? DefaultBaseUrl : baseUrl;
		}

		public const string DefaultBaseUrl = "https://www.makeshop.jp/api/";

		private static void InitializeRequiredColumns()
		{
			// Only member entry has required columns; every other endpoint skips the check.
			TableRegistry.requiredColumnsByEndpoint = new KeyValueMap<string, ItemList<string>>();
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
			TableRegistry.requiredColumnsByEndpoint.Put("member/entry/", columns);
		}

		private static void InitializeAccessCodes()
		{
			TableRegistry.AccessCodeMap = new KeyValueMap<string, string>();
			TableRegistry.AccessCodeMap.Put("ordersaccesscode", "");
			TableRegistry.AccessCodeMap.Put("membersaccesscode", "member/auth/");
			TableRegistry.AccessCodeMap.Put("productsaccesscode", "product/auth/");
		}
	}
}
