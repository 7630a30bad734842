using System.Runtime.CompilerServices;
using EvdeFen.Sql;

namespace App.Messaging
{
	/// <summary>
	/// Static endpoint tables shared by every connection, filled once on first use.
	/// </summary>
	class TableRegistry
	{
		public static KeyValueMap<string, KeyValueMap<string, string>> TableSettings;

		public static KeyValueMap<string, string> Endpoints;

		public static KeyValueMap<string, string> AccessCodeMap;

		public static KeyValueMap<string, ItemList<string>> requiredColumnsByEndpoint;

		private static object syncRoot = new object();

		public static void Initialize()
		{
			// Checked without the lock, then filled under the lock. It is not checked again
			// inside, so two threads that both saw null will each rebuild it.
			if (TableRegistry.TableSettings == null)
			{
				object lockObject;
				System.Threading.Monitor.Enter(lockObject = TableRegistry.syncRoot);
				try
				{
					TableRegistry.InitializeAccessCodes();
					TableRegistry.InitializeRequiredColumns();
					// TableSettings is assigned after the other maps, so those already exist when it
					// becomes non-null.
					TableRegistry.TableSettings = new KeyValueMap<string, KeyValueMap<string, string>>();
					KeyValueMap<string, string> tableEndpoints = new KeyValueMap<string, string>();
					tableEndpoints.A("SELECT", "member/search/");
					tableEndpoints.A("INSERT", "member/entry/");
					tableEndpoints.A("UPDATE", "member/modify/");
					tableEndpoints.A("DELETE", "member/delete/");
					tableEndpoints.A("ACCESSSCODE", "membersaccesscode");
					TableRegistry.TableSettings.A("members", tableEndpoints);
					tableEndpoints = new KeyValueMap<string, string>();
					tableEndpoints.A("SELECT", "orderinfo/");
					tableEndpoints.A("ACCESSSCODE", "ordersaccesscode");
					TableRegistry.TableSettings.A("orders", tableEndpoints);
					// All order sub-tables share one endpoint map, so changing it changes every
					// one of them.
					TableRegistry.TableSettings.A("orderdeliveries", tableEndpoints);
					TableRegistry.TableSettings.A("orderdeliverycarriages", tableEndpoints);
					TableRegistry.TableSettings.A("orderdeliverynotes", tableEndpoints);
					TableRegistry.TableSettings.A("orderdeliverylineitems", tableEndpoints);
					TableRegistry.TableSettings.A("ordernotes", tableEndpoints);
					TableRegistry.TableSettings.A("orderlineitems", tableEndpoints);
					tableEndpoints = new KeyValueMap<string, string>();
					tableEndpoints.A("SELECT", "product/search/");
					tableEndpoints.A("ACCESSSCODE", "productsaccesscode");
					TableRegistry.TableSettings.A("products", tableEndpoints);
					// Likewise all product sub-tables share the products map.
					TableRegistry.TableSettings.A("productcategories", tableEndpoints);
					TableRegistry.TableSettings.A("productoptionitems", tableEndpoints);
					TableRegistry.TableSettings.A("productmembergroupprices", tableEndpoints);
					TableRegistry.TableSettings.A("productselectoptions", tableEndpoints);
					TableRegistry.TableSettings.A("productoptiongroupitems", tableEndpoints);
					TableRegistry.TableSettings.A("productnameoptiongroups", tableEndpoints);
					TableRegistry.Endpoints = new KeyValueMap<string, string>();
					TableRegistry.Endpoints.A("productuploadoperations", "webftp/");
					TableRegistry.Endpoints.A("memberauthenticationconfirm", "member/confirm/");
					TableRegistry.Endpoints.A("orderstatuschange", "orderinfo/");
					TableRegistry.Endpoints.A("deliverystatuschange", "orderinfo/");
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
			if (TableRegistry.TableSettings.ContainsKey(tableName) && TableRegistry.TableSettings.r(tableName).ContainsKey(operation))
			{
				result = TableRegistry.TableSettings.r(tableName).r(operation);
			}
			else
			{
				result = null;
			}
			return result;
		}

		public static string j(string tableName, string operation)
		{
			return GetEndpoint(tableName, operation);
		}

		public static KeyValueMap<string, KeyValueMap<string, string>> h
		{
			get { return TableRegistry.TableSettings; }
		}

		public static KeyValueMap<string, ItemList<string>> fvz
		{
			get { return TableRegistry.requiredColumnsByEndpoint; }
		}

		public static void B()
		{
			Initialize();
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
			TableRegistry.requiredColumnsByEndpoint.A("member/entry/", columns);
		}

		private static void InitializeAccessCodes()
		{
			TableRegistry.AccessCodeMap = new KeyValueMap<string, string>();
			TableRegistry.AccessCodeMap.A("ordersaccesscode", "");
			TableRegistry.AccessCodeMap.A("membersaccesscode", "member/auth/");
			TableRegistry.AccessCodeMap.A("productsaccesscode", "product/auth/");
		}
	}
}
