// Stand-in for the web shop's HTTP API (https://www.makeshop.jp/api/), for tests and the example: an HTTP
// server on 127.0.0.1 serving the endpoints of 013's App/ConnectionSettings/ApiConfiguration.cs as the
// provider's code calls them (POST, form-encoded fields, XML replies), over the data in ShopData.cs, which
// it searches and changes. Use it in-process (new ShopServer().Start(port), BaseUrl, Stop()) or run
// ShopServer.exe <port> [page size].
//
// Members and products: a call to member/auth/ or product/auth/ (auth_code, shop_id, process) answers
// result_data/access_url and expire_date; the search/entry/modify/delete call then goes to that access_url.
// Orders (orderinfo/) and member/confirm/ take the shop id and a token in the form; webftp/ takes id and pw
// and answers, in plain text, the upload url and a key for the multipart upload of a CSV (or zip of CSVs).
// Errors answer HTTP 404 (wrong shop id, access code, token or member login) or 400, with
// result_data/status_code and error_message (orderinfo/: response/code and message).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml;

namespace ShopStub
{
	public sealed class ShopServer : IDisposable
	{
		public const string ShopId = "stubshop";
		public const string MembersAccessCode = "memberscode";
		public const string OrdersAccessCode = "orderscode";
		public const string ProductsAccessCode = "productscode";
		public const string MemberAuthenticationCode = "confirmcode";
		/// <summary>The webftp password ("Password" connection property); the provider sends its first 12 characters.</summary>
		public const string Password = "ftppass";

		/// <summary>Records per page of a member or product search (display_page picks the page).</summary>
		public int PageSize { get; set; }
		/// <summary>Gets a line per request when set.</summary>
		public TextWriter Log { get; set; }
		public int Port { get; private set; }
		/// <summary>Where the provider's API base url should point, e.g. http://127.0.0.1:8089/api/.</summary>
		public string BaseUrl { get { return "http://127.0.0.1:" + Port + "/api/"; } }

		private readonly ShopData data = new ShopData();
		private readonly Dictionary<string, string[]> tokens = new Dictionary<string, string[]>();
		private readonly Dictionary<string, DateTime> uploadKeys = new Dictionary<string, DateTime>();
		private readonly object sync = new object();
		private HttpListener listener;
		private Thread thread;

		public ShopServer()
		{
			PageSize = 100;
		}

		/// <summary>Starts listening on 127.0.0.1:port; port 0 takes a free port.</summary>
		public void Start(int port)
		{
			if (port == 0)
			{
				TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
				probe.Start();
				port = ((IPEndPoint)probe.LocalEndpoint).Port;
				probe.Stop();
			}
			Port = port;
			listener = new HttpListener();
			listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
			listener.Start();
			thread = new Thread(Serve) { IsBackground = true, Name = "ShopServer" };
			thread.Start();
		}

		public void Stop()
		{
			if (listener == null)
				return;
			listener.Close();
			listener = null;
			thread.Join(5000);
		}

		public void Dispose()
		{
			Stop();
		}

		private void Serve()
		{
			HttpListener current = listener;
			while (true)
			{
				HttpListenerContext context;
				try
				{
					context = current.GetContext();
				}
				catch (Exception)
				{
					return;
				}
				try
				{
					Handle(context);
				}
				catch (Exception e)
				{
					if (Log != null)
						Log.WriteLine("error: " + e);
				}
			}
		}

		/// <summary>An API error: HTTP status, code and message of the reply.</summary>
		private sealed class ShopError : Exception
		{
			public readonly int Status;
			public ShopError(int status, string message) : base(message)
			{
				Status = status;
			}
		}

		private sealed class Reply
		{
			public int Status = 200;
			public string ContentType;
			public byte[] Body;
		}

		private void Handle(HttpListenerContext context)
		{
			HttpListenerRequest request = context.Request;
			byte[] body;
			using (MemoryStream buffer = new MemoryStream())
			{
				request.InputStream.CopyTo(buffer);
				body = buffer.ToArray();
			}
			string path = request.Url.AbsolutePath;
			if (!path.EndsWith("/"))
				path += "/";
			string endpoint = path.StartsWith("/api/") ? path.Substring(5) : null;
			bool orders = endpoint == "orderinfo/";
			Reply reply;
			lock (sync)
			{
				try
				{
					if (endpoint == "webftp/upload/")
						reply = Upload(request.ContentType, body);
					else
					{
						Dictionary<string, string> form = ParseForm(Encoding.UTF8.GetString(body));
						Dictionary<string, string> query = ParseForm(request.Url.Query.TrimStart('?'));
						reply = Route(endpoint, form, query);
					}
				}
				catch (Exception e)
				{
					int status = e is ShopError ? ((ShopError)e).Status : 500;
					reply = Xml(orders ? new Node("response", ShopData.F("code", status), ShopData.F("message", e.Message))
						: new Node("result_data", ShopData.F("status_code", status), ShopData.F("error_message", e.Message)));
					reply.Status = status;
				}
			}
			if (Log != null)
				Log.WriteLine(request.HttpMethod + " " + request.Url.PathAndQuery + " -> " + reply.Status);
			context.Response.StatusCode = reply.Status;
			context.Response.ContentType = reply.ContentType;
			context.Response.ContentLength64 = reply.Body.Length;
			context.Response.OutputStream.Write(reply.Body, 0, reply.Body.Length);
			context.Response.Close();
		}

		private Reply Route(string endpoint, Dictionary<string, string> form, Dictionary<string, string> query)
		{
			switch (endpoint)
			{
				case "member/auth/":
					return Authenticate("member", MembersAccessCode, form, "search", "entry", "modify", "delete");
				case "product/auth/":
					return Authenticate("product", ProductsAccessCode, form, "search");
				case "member/search/":
					CheckToken("member", "search", query);
					return SearchMembers(form);
				case "member/entry/":
					CheckToken("member", "entry", query);
					return EnterMember(form);
				case "member/modify/":
					CheckToken("member", "modify", query);
					return ModifyMember(form);
				case "member/delete/":
					CheckToken("member", "delete", query);
					return DeleteMember(form);
				case "product/search/":
					CheckToken("product", "search", query);
					return SearchProducts(form);
				case "member/confirm/":
					return ConfirmMember(form);
				case "orderinfo/":
					return OrderInfo(form);
				case "webftp/":
					return FtpLogin(form);
				default:
					throw new ShopError(404, "Unknown API: " + endpoint);
			}
		}

		// ---- requests and replies ----

		private static Dictionary<string, string> ParseForm(string text)
		{
			Dictionary<string, string> form = new Dictionary<string, string>();
			foreach (string pair in text.Split('&'))
			{
				if (pair.Length == 0)
					continue;
				int eq = pair.IndexOf('=');
				string name = eq < 0 ? pair : pair.Substring(0, eq);
				string value = eq < 0 ? "" : pair.Substring(eq + 1);
				form[Decode(name)] = Decode(value);
			}
			return form;
		}

		private static string Decode(string text)
		{
			return Uri.UnescapeDataString(text.Replace('+', ' '));
		}

		/// <summary>Rejects a field the endpoint does not take.</summary>
		private static void Allow(Dictionary<string, string> form, params string[] names)
		{
			foreach (string key in form.Keys)
				if (Array.IndexOf(names, key) < 0)
					throw new ShopError(400, "Unknown parameter: " + key);
		}

		private static string Value(Dictionary<string, string> form, string name)
		{
			string value;
			return form.TryGetValue(name, out value) && value.Length > 0 ? value : null;
		}

		private static string Required(Dictionary<string, string> form, string name)
		{
			string value = Value(form, name);
			if (value == null)
				throw new ShopError(400, name + " is required.");
			return value;
		}

		private static Reply Xml(Node root)
		{
			MemoryStream buffer = new MemoryStream();
			XmlWriterSettings settings = new XmlWriterSettings { Encoding = new UTF8Encoding(false) };
			using (XmlWriter writer = XmlWriter.Create(buffer, settings))
				root.Write(writer);
			return new Reply { ContentType = "application/xml; charset=UTF-8", Body = buffer.ToArray() };
		}

		private static Reply Text(string text)
		{
			return new Reply { ContentType = "text/plain; charset=EUC-JP", Body = Encoding.ASCII.GetBytes(text) };
		}

		private static Node Success(params Node[] content)
		{
			Node result = new Node("result_data", ShopData.F("status_code", 200));
			result.Children.AddRange(content);
			return result;
		}

		// ---- two-step authentication ----

		private Reply Authenticate(string kind, string accessCode, Dictionary<string, string> form, params string[] processes)
		{
			Allow(form, "auth_code", "shop_id", "process");
			if (Value(form, "shop_id") != ShopId || Value(form, "auth_code") != accessCode)
				throw new ShopError(404, "The shop id or the authorization code is wrong.");
			string process = Required(form, "process");
			if (Array.IndexOf(processes, process) < 0)
				throw new ShopError(400, "Unknown process: " + process);
			string token = Guid.NewGuid().ToString("N");
			DateTime expires = ShopData.Now().AddMinutes(30);
			tokens[token] = new[] { kind, process, expires.ToString("yyyyMMddHHmmss") };
			return Xml(Success(ShopData.F("access_url", BaseUrl + kind + "/" + process + "/?token=" + token),
				ShopData.F("expire_date", expires.ToString("yyyy-MM-dd HH:mm:ss"))));
		}

		private void CheckToken(string kind, string process, Dictionary<string, string> query)
		{
			string[] token;
			if (!tokens.TryGetValue(Value(query, "token") ?? "", out token) || token[0] != kind || token[1] != process
				|| string.CompareOrdinal(token[2], ShopData.Now().ToString("yyyyMMddHHmmss")) < 0)
				throw new ShopError(404, "The access url is wrong or has expired.");
		}

		// ---- searches ----

		/// <summary>A date bound of the form yyyyMMdd[HHmm[ss]], widened to the given length.</summary>
		private static string Bound(Dictionary<string, string> form, string name, int length, bool upper)
		{
			string value = Value(form, name);
			if (value == null)
				return null;
			long digits;
			if (!long.TryParse(value, NumberStyles.None, CultureInfo.InvariantCulture, out digits)
				|| (value.Length != 8 && value.Length != 12 && value.Length != 14))
				throw new ShopError(400, name + " is not a date: " + value);
			return value.Length >= length ? value.Substring(0, length) : value + new string(upper ? '9' : '0', length - value.Length);
		}

		private static bool InRange(string value, string from, string to)
		{
			if (from == null && to == null)
				return true;
			if (string.IsNullOrEmpty(value))
				return false;
			return (from == null || string.CompareOrdinal(value, from) >= 0) && (to == null || string.CompareOrdinal(value, to) <= 0);
		}

		private static int Number(Node node, string name)
		{
			int value;
			int.TryParse(node.Get(name), out value);
			return value;
		}

		/// <summary>One page of the matches under result_data/&lt;listName&gt;, with total_count and display_record_from/to.</summary>
		private Reply Page(Dictionary<string, string> form, List<Node> matches, string listName)
		{
			int page;
			if (!int.TryParse(Value(form, "display_page") ?? "1", out page) || page < 1)
				throw new ShopError(400, "display_page is not a page number.");
			int first = (page - 1) * PageSize;
			Node list = new Node(listName);
			for (int i = first; i < matches.Count && i < first + PageSize; i++)
				list.Children.Add(matches[i]);
			int shown = list.Children.Count;
			return Xml(Success(ShopData.F("total_count", matches.Count), ShopData.F("display_record_from", shown == 0 ? 0 : first + 1),
				ShopData.F("display_record_to", shown == 0 ? 0 : first + shown), list));
		}

		/// <summary>Sorts by sort_order; orders holds, per value: the value, field, numeric?, descending?.</summary>
		private static void Sort(List<Node> nodes, string sortOrder, params object[] orders)
		{
			if (sortOrder == null)
				return;
			int index = 0;
			while (index < orders.Length && (string)orders[index] != sortOrder)
				index += 4;
			if (index >= orders.Length)
				throw new ShopError(400, "Unknown sort_order: " + sortOrder);
			string field = (string)orders[index + 1];
			bool numeric = (bool)orders[index + 2], descending = (bool)orders[index + 3];
			List<Node> copy = new List<Node>(nodes);
			// A stable sort: equal keys keep their order.
			nodes.Sort((x, y) =>
			{
				int c = numeric ? Number(x, field).CompareTo(Number(y, field)) : string.CompareOrdinal(x.Get(field), y.Get(field));
				return c != 0 ? (descending ? -c : c) : copy.IndexOf(x).CompareTo(copy.IndexOf(y));
			});
		}

		private Reply SearchMembers(Dictionary<string, string> form)
		{
			Allow(form, "member_id", "join_date_from", "join_date_to", "getdeleted", "sort_order", "display_page");
			string id = Value(form, "member_id");
			string from = Bound(form, "join_date_from", 8, false), to = Bound(form, "join_date_to", 8, true);
			bool deleted = Value(form, "getdeleted") == "1";
			List<Node> matches = new List<Node>();
			foreach (Member m in data.Members)
				if ((!m.Deleted || deleted) && (id == null || m.Data.Get("member_id") == id) && InRange(m.Data.Get("join_date"), from, to))
					matches.Add(m.Data);
			Sort(matches, Value(form, "sort_order"), "0", "join_date", false, true, "1", "join_date", false, false);
			return Page(form, matches, "member_list");
		}

		private Reply SearchProducts(Dictionary<string, string> form)
		{
			Allow(form, "brand_code", "ubrand_code", "last_update_from", "last_update_to", "category_code", "sort_order", "display_page");
			string brand = Value(form, "brand_code"), ubrand = Value(form, "ubrand_code"), category = Value(form, "category_code");
			string from = Bound(form, "last_update_from", 14, false), to = Bound(form, "last_update_to", 14, true);
			List<Node> matches = new List<Node>();
			foreach (Node p in data.Products)
				if ((brand == null || p.Get("brand_code") == brand) && (ubrand == null || p.Get("ubrand_code") == ubrand)
					&& InRange(p.Get("modified_date"), from, to) && (category == null || HasCategory(p, category)))
					matches.Add(p);
			Sort(matches, Value(form, "sort_order"), "0", "product_name", false, false, "1", "product_name", false, true,
				"2", "price", true, false, "3", "price", true, true, "4", "created_date", false, false,
				"5", "created_date", false, true, "6", "modified_date", false, false, "7", "modified_date", false, true);
			return Page(form, matches, "product_list");
		}

		private static bool HasCategory(Node product, string code)
		{
			Node categories = product.Child("categories");
			return categories != null && categories.All("category").Exists(c => c.Get("category_code") == code);
		}

		// ---- member entry, modify, delete, confirm ----

		private Member FindMember(string id)
		{
			return data.Members.Find(m => !m.Deleted && m.Data.Get("member_id") == id);
		}

		/// <summary>Takes the member fields of the form; dates as yyyyMMdd.</summary>
		private static void SetMemberFields(Member member, Dictionary<string, string> form)
		{
			foreach (KeyValuePair<string, string> field in form)
			{
				if (field.Key == "member_id" || field.Key == "display_page")
					continue;
				if ((field.Key == "birthday" || field.Key == "member_point_expire_date" || field.Key == "join_date")
					&& field.Value.Length > 0 && field.Value.Length != 8)
					throw new ShopError(400, field.Key + " is not a yyyyMMdd date: " + field.Value);
				if (field.Key == "member_password")
					member.Password = field.Value;
				else
					member.Data.Set(field.Key, field.Value);
			}
		}

		private static void AllowMemberFields(Dictionary<string, string> form)
		{
			string[] names = new string[ShopData.MemberFields.Length + 1];
			ShopData.MemberFields.CopyTo(names, 0);
			names[names.Length - 1] = "display_page";
			Allow(form, names);
		}

		private Reply EnterMember(Dictionary<string, string> form)
		{
			AllowMemberFields(form);
			string id = Required(form, "member_id");
			foreach (string name in new[] { "member_name", "member_password", "email" })
				Required(form, name);
			if (data.Members.Exists(m => m.Data.Get("member_id") == id))
				throw new ShopError(400, "The member id is already used: " + id);
			Member member = new Member { Data = ShopData.Fields("member", "member_id", id, "join_date", ShopData.Now().ToString("yyyyMMdd"),
				"group_id", 1, "group_name", "Regular", "member_point", 0) };
			SetMemberFields(member, form);
			data.Members.Add(member);
			return Xml(Success(ShopData.F("member_id", id)));
		}

		private Reply ModifyMember(Dictionary<string, string> form)
		{
			AllowMemberFields(form);
			string id = Required(form, "member_id");
			Member member = FindMember(id);
			if (member == null)
				throw new ShopError(400, "No such member: " + id);
			form.Remove("join_date");
			SetMemberFields(member, form);
			return Xml(Success(ShopData.F("member_id", id)));
		}

		private Reply DeleteMember(Dictionary<string, string> form)
		{
			Allow(form, "member_id", "display_page");
			string id = Required(form, "member_id");
			Member member = FindMember(id);
			if (member == null)
				throw new ShopError(400, "No such member: " + id);
			member.Deleted = true;
			return Xml(Success(ShopData.F("member_id", id)));
		}

		/// <summary>Checks a member's login (member id, or e-mail where login_email is Y) and password.</summary>
		private Reply ConfirmMember(Dictionary<string, string> form)
		{
			Allow(form, "shop_id", "token", "member_id", "password");
			if (Value(form, "shop_id") != ShopId || Value(form, "token") != MemberAuthenticationCode)
				throw new ShopError(404, "The shop id or the authentication code is wrong.");
			string login = Value(form, "member_id");
			Member member = data.Members.Find(m => !m.Deleted && (m.Data.Get("member_id") == login
				|| (m.Data.Get("login_email") == "Y" && m.Data.Get("email") == login)));
			if (member == null || member.Password != Value(form, "password"))
				throw new ShopError(404, "The member id or the password is wrong.");
			return Xml(Success(ShopData.F("member_id", member.Data.Get("member_id"))));
		}

		// ---- orders ----

		private Reply OrderInfo(Dictionary<string, string> form)
		{
			if (Value(form, "shopid") != ShopId || Value(form, "token") != OrdersAccessCode)
				throw new ShopError(404, "The shop id or the token is wrong.");
			string cmd = Value(form, "cmd");
			if (cmd == "get")
				return SearchOrders(form);
			if (cmd == "status")
				return ChangeOrderStatus(form);
			if (cmd == "deliver")
				return ChangeDeliveryStatus(form);
			throw new ShopError(400, "Unknown cmd: " + cmd);
		}

		private Reply SearchOrders(Dictionary<string, string> form)
		{
			Allow(form, "shopid", "token", "cmd", "ordernum", "start", "end", "canceled");
			string number = Value(form, "ordernum");
			string from = Bound(form, "start", 14, false), to = Bound(form, "end", 14, true);
			bool canceled = Value(form, "canceled") == "1";
			Node list = new Node("orders");
			foreach (Node order in data.Orders)
				if ((number == null || order.Get("ordernum") == number) && InRange(order.Get("date"), from, to)
					&& (canceled || order.Get("status") != "0"))
					list.Children.Add(order);
			list.Children.Sort((x, y) => string.CompareOrdinal(x.Get("date"), y.Get("date")));
			return Xml(list);
		}

		private Node FindOrder(Dictionary<string, string> form)
		{
			string number = Required(form, "ordernum");
			Node order = data.Orders.Find(o => o.Get("ordernum") == number);
			if (order == null)
				throw new ShopError(400, "No such order: " + number);
			return order;
		}

		/// <summary>The deliveries named by deliveryid (empty or 0: all of the order's deliveries).</summary>
		private static List<Node> FindDeliveries(Node order, Dictionary<string, string> form)
		{
			List<Node> deliveries = order.Child("deliveries").All("delivery");
			string id = Value(form, "deliveryid");
			if (id == null || id == "0")
				return deliveries;
			List<Node> found = deliveries.FindAll(d => d.Get("delivery_id") == id);
			if (found.Count == 0)
				throw new ShopError(400, "No such delivery: " + id);
			return found;
		}

		private static void AddToMemo(Node order, string reason)
		{
			if (reason != null)
				order.Set("ordermemo", string.IsNullOrEmpty(order.Get("ordermemo")) ? reason : order.Get("ordermemo") + "\n" + reason);
		}

		private static Reply OrderReply()
		{
			return Xml(new Node("response", ShopData.F("code", 200), ShopData.F("message", "OK")));
		}

		/// <summary>cmd=status: cancels the order (status 0 is the only status it takes).</summary>
		private Reply ChangeOrderStatus(Dictionary<string, string> form)
		{
			Allow(form, "shopid", "token", "cmd", "status", "ordernum", "result", "deliveryid");
			Node order = FindOrder(form);
			if (Value(form, "status") != "0")
				throw new ShopError(400, "status must be 0 (cancel).");
			FindDeliveries(order, form);
			if (order.Get("status") == "0")
				throw new ShopError(400, "The order is already canceled: " + order.Get("ordernum"));
			order.Set("status", "0");
			AddToMemo(order, Value(form, "result"));
			return OrderReply();
		}

		/// <summary>cmd=deliver: sets the delivery status (1, 2, 3 or 9), carrier and slip number.</summary>
		private Reply ChangeDeliveryStatus(Dictionary<string, string> form)
		{
			Allow(form, "shopid", "token", "cmd", "send_mail", "ordernum", "deliveryid", "status", "carrier", "deliverynum", "result");
			Node order = FindOrder(form);
			string status = Required(form, "status");
			if (Array.IndexOf(new[] { "1", "2", "3", "9" }, status) < 0)
				throw new ShopError(400, "Unknown delivery status: " + status);
			if (order.Get("status") == "0")
				throw new ShopError(400, "The order is canceled: " + order.Get("ordernum"));
			foreach (Node delivery in FindDeliveries(order, form))
			{
				delivery.Set("delivery_status", status);
				if (status == "1" || status == "2")
					delivery.Set("delivery_order", status);
				if (status == "3")
					delivery.Set("shipping_date", ShopData.Now().ToString("yyyyMMddHHmmss"));
				if (Value(form, "carrier") != null)
					delivery.Set("carrier", Value(form, "carrier"));
				if (Value(form, "deliverynum") != null)
					delivery.Set("daliverynum", Value(form, "deliverynum"));
			}
			AddToMemo(order, Value(form, "result"));
			return OrderReply();
		}

		// ---- product upload (webftp) ----

		private Reply FtpLogin(Dictionary<string, string> form)
		{
			string password = Password.Length > 12 ? Password.Substring(0, 12) : Password;
			if (Value(form, "id") != ShopId || Value(form, "pw") != password)
				return Text("ERROR: the shop id or the password is wrong.");
			string key = Guid.NewGuid().ToString("N");
			uploadKeys[key] = DateTime.UtcNow.AddMinutes(30);
			return Text(BaseUrl + "webftp/upload/\n" + key);
		}

		/// <summary>The multipart upload: src, key, dest (0 categories, 1 products, 2 options, 3 member group prices) and upload_file.</summary>
		private Reply Upload(string contentType, byte[] body)
		{
			int at = contentType == null ? -1 : contentType.IndexOf("boundary=", StringComparison.OrdinalIgnoreCase);
			if (at < 0)
				return Text("ERROR: not a multipart upload.");
			string boundary = "--" + contentType.Substring(at + 9).Trim('"');
			// Latin-1 keeps every byte as one char, so the file part goes back to its bytes unchanged.
			Encoding latin1 = Encoding.GetEncoding("ISO-8859-1");
			Dictionary<string, string> fields = new Dictionary<string, string>();
			string fileName = null;
			byte[] file = null;
			foreach (string part in latin1.GetString(body).Split(new[] { boundary }, StringSplitOptions.None))
			{
				int headerEnd = part.IndexOf("\r\n\r\n", StringComparison.Ordinal);
				if (headerEnd < 0)
					continue;
				string headers = part.Substring(0, headerEnd);
				string content = part.Substring(headerEnd + 4);
				if (content.EndsWith("\r\n"))
					content = content.Substring(0, content.Length - 2);
				string name = HeaderValue(headers, "name");
				if (name == "upload_file")
				{
					fileName = HeaderValue(headers, "filename");
					file = latin1.GetBytes(content);
				}
				else if (name != null)
					fields[name] = content;
			}
			string key;
			DateTime expires;
			if (!fields.TryGetValue("key", out key) || !uploadKeys.TryGetValue(key, out expires) || expires < DateTime.UtcNow)
				return Text("ERROR: the key is wrong or has expired.");
			string dest;
			fields.TryGetValue("dest", out dest);
			if (Array.IndexOf(new[] { "0", "1", "2", "3" }, dest) < 0)
				return Text("ERROR: unknown dest: " + dest);
			if (file == null || fileName == null)
				return Text("ERROR: no upload_file.");
			List<string> csvs = new List<string>();
			if (fileName.EndsWith(".csv", StringComparison.OrdinalIgnoreCase))
				csvs.Add(Encoding.UTF8.GetString(file));
			else if (fileName.EndsWith(".zip", StringComparison.OrdinalIgnoreCase))
			{
				using (ZipArchive zip = new ZipArchive(new MemoryStream(file)))
					foreach (ZipArchiveEntry entry in zip.Entries)
						if (entry.Name.EndsWith(".csv", StringComparison.OrdinalIgnoreCase))
							using (StreamReader reader = new StreamReader(entry.Open(), Encoding.UTF8))
								csvs.Add(reader.ReadToEnd());
			}
			else
				return Text("ERROR: the stand-in takes .csv and .zip files: " + fileName);
			int rows = 0;
			try
			{
				foreach (string csv in csvs)
					rows += ApplyCsv(dest, csv);
			}
			catch (ShopError e)
			{
				return Text("ERROR: " + e.Message);
			}
			return Text("OK: " + rows + " rows");
		}

		private static string HeaderValue(string headers, string name)
		{
			foreach (string marker in new[] { " " + name + "=\"", ";" + name + "=\"" })
			{
				int at = headers.IndexOf(marker, StringComparison.Ordinal);
				if (at >= 0)
				{
					int start = at + marker.Length;
					return headers.Substring(start, headers.IndexOf('"', start) - start);
				}
			}
			return null;
		}

		/// <summary>
		/// A CSV whose first line names the columns (element names of the product search reply) and whose
		/// rows carry brand_code. dest 1: product fields (a new brand_code adds a product); dest 0: category_code,
		/// category_path; dest 2: option_id, option_ubrand_code, price, stock, jancode (select options);
		/// dest 3: group_id, group_name, price, point, point_type (member group prices). Returns the rows taken.
		/// </summary>
		private int ApplyCsv(string dest, string csv)
		{
			string[] lines = csv.Replace("\r\n", "\n").Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
			if (lines.Length == 0)
				return 0;
			string[] header = lines[0].Trim().Split(',');
			if (Array.IndexOf(header, "brand_code") < 0)
				throw new ShopError(400, "the first line lacks brand_code.");
			string now = ShopData.Now().ToString("yyyyMMddHHmmss");
			for (int i = 1; i < lines.Length; i++)
			{
				string[] values = lines[i].Trim().Split(',');
				if (values.Length != header.Length)
					throw new ShopError(400, "line " + (i + 1) + " has " + values.Length + " values, the header " + header.Length + ".");
				Dictionary<string, string> row = new Dictionary<string, string>();
				for (int c = 0; c < header.Length; c++)
					row[header[c]] = values[c];
				Node product = data.Product(row["brand_code"]);
				if (product == null && dest != "1")
					throw new ShopError(400, "line " + (i + 1) + ": no such product: " + row["brand_code"]);
				if (product == null)
				{
					product = ShopData.Fields("product", "brand_code", row["brand_code"], "created_date", now);
					data.Products.Add(product);
				}
				if (dest == "1")
					foreach (KeyValuePair<string, string> field in row)
						product.Set(field.Key, field.Value);
				else if (dest == "0")
					Upsert(product, "categories", "category", "category_code", row);
				else if (dest == "2")
				{
					if (product.Child("option") == null)
						product.Children.Add(new Node("option"));
					Upsert(product.Child("option"), "select_options", "select_option", "option_id", row);
				}
				else
					Upsert(product, "member_group_prices", "member_group_price", "group_id", row);
				product.Set("modified_date", now);
			}
			return lines.Length - 1;
		}

		/// <summary>Sets the fields of the list entry whose key matches the row (adding it when none does).</summary>
		private static void Upsert(Node parent, string listName, string entryName, string keyName, Dictionary<string, string> row)
		{
			string key;
			if (!row.TryGetValue(keyName, out key))
				throw new ShopError(400, "the first line lacks " + keyName + ".");
			if (parent.Child(listName) == null)
				parent.Children.Add(new Node(listName));
			Node list = parent.Child(listName);
			Node entry = list.All(entryName).Find(e => e.Get(keyName) == key);
			if (entry == null)
				list.Children.Add(entry = new Node(entryName));
			foreach (KeyValuePair<string, string> field in row)
				if (field.Key != "brand_code")
					entry.Set(field.Key, field.Value);
		}
	}
}
