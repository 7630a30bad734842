// Stand-in for the web shop's HTTP API (for tests and the example): the data it holds. Members, orders
// and products are kept as small element trees shaped like the XML the shop replies with (element and
// attribute names as in the `internalname` attributes of the table scripts in
// 015_AppMessaging/src/ScriptRegistry.cs), seeded here in code; ShopServer.cs serves and changes them.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;

namespace ShopStub
{
	/// <summary>One element: name, optional text, attributes and child elements.</summary>
	internal sealed class Node
	{
		public readonly string Name;
		public string Text;
		public readonly List<KeyValuePair<string, string>> Attributes = new List<KeyValuePair<string, string>>();
		public readonly List<Node> Children = new List<Node>();

		/// <summary>Content items: a Node is a child, a string the text, a KeyValuePair an attribute.</summary>
		public Node(string name, params object[] content)
		{
			Name = name;
			foreach (object item in content)
			{
				if (item is Node)
					Children.Add((Node)item);
				else if (item is KeyValuePair<string, string>)
					Attributes.Add((KeyValuePair<string, string>)item);
				else if (item != null)
					Text = Convert.ToString(item, CultureInfo.InvariantCulture);
			}
		}

		public Node Child(string name)
		{
			return Children.Find(c => c.Name == name);
		}

		public List<Node> All(string name)
		{
			return Children.FindAll(c => c.Name == name);
		}

		public string Get(string name)
		{
			Node child = Child(name);
			return child == null ? null : child.Text;
		}

		public void Set(string name, string value)
		{
			Node child = Child(name);
			if (child == null)
				Children.Add(new Node(name, value));
			else
				child.Text = value;
		}

		public string Attr(string name)
		{
			foreach (KeyValuePair<string, string> a in Attributes)
				if (a.Key == name)
					return a.Value;
			return null;
		}

		public void Write(XmlWriter writer)
		{
			writer.WriteStartElement(Name);
			foreach (KeyValuePair<string, string> a in Attributes)
				writer.WriteAttributeString(a.Key, a.Value);
			if (Text != null)
				writer.WriteString(Text);
			foreach (Node child in Children)
				child.Write(writer);
			writer.WriteEndElement();
		}
	}

	internal sealed class Member
	{
		public Node Data;
		public string Password;
		public bool Deleted;
	}

	/// <summary>The shop's data and its seed.</summary>
	internal sealed class ShopData
	{
		/// <summary>The member fields the shop takes and returns (member_password is taken, never returned).</summary>
		public static readonly string[] MemberFields = {
			"member_id", "member_name", "member_name_kana", "join_date", "group_id", "group_name", "email", "member_password",
			"email_magazine_receive", "sex", "birthday", "member_point", "member_point_expire_date", "recommand_member_id",
			"home_post", "home_prefecture_code", "home_prefecture", "home_address1", "home_address2", "home_phone", "home_fax",
			"mobile_phone", "mobile_email", "office_name", "office_name_kana", "office_department", "office_post",
			"office_prefecture_code", "office_prefecture", "office_address", "office_phone", "additional_option1",
			"additional_option2", "additional_option3", "additional_option4", "additional_option5", "additional_option6",
			"additional_option7", "login_email", "memo" };

		public readonly List<Member> Members = new List<Member>();
		public readonly List<Node> Orders = new List<Node>();
		public readonly List<Node> Products = new List<Node>();

		/// <summary>The shop's clock is Japan time (UTC+9).</summary>
		public static DateTime Now()
		{
			return DateTime.UtcNow.AddHours(9);
		}

		/// <summary>A leaf element; none (null) for a null value.</summary>
		public static Node F(string name, object value)
		{
			return value == null ? null : new Node(name, value);
		}

		public static KeyValuePair<string, string> A(string name, object value)
		{
			return new KeyValuePair<string, string>(name, Convert.ToString(value, CultureInfo.InvariantCulture));
		}

		/// <summary>An element of leaf children from name/value pairs; null values are left out.</summary>
		public static Node Fields(string name, params object[] pairs)
		{
			Node node = new Node(name);
			for (int i = 0; i < pairs.Length; i += 2)
				if (pairs[i + 1] != null)
					node.Children.Add(F((string)pairs[i], pairs[i + 1]));
			return node;
		}

		public ShopData()
		{
			SeedMembers();
			SeedProducts();
			SeedOrders();
		}

		private void AddMember(string password, bool deleted, params object[] pairs)
		{
			Members.Add(new Member { Data = Fields("member", pairs), Password = password, Deleted = deleted });
		}

		private void SeedMembers()
		{
			AddMember("taro-pass", false, "member_id", "taro", "member_name", "Taro Yamada", "member_name_kana", "YAMADA TARO",
				"join_date", "20200401", "group_id", 1, "group_name", "Regular", "email", "taro@example.com",
				"email_magazine_receive", "Y", "sex", 0, "birthday", "19800115", "member_point", 120,
				"member_point_expire_date", "20261231", "home_post", "1500001", "home_prefecture_code", "13",
				"home_prefecture", "Tokyo", "home_address1", "1-2-3 Jingumae Shibuya-ku", "home_phone", "0312345678",
				"login_email", "N", "memo", "Prefers morning delivery");
			AddMember("hanako-pass", false, "member_id", "hanako", "member_name", "Hanako Sato", "member_name_kana", "SATO HANAKO",
				"join_date", "20210615", "group_id", 2, "group_name", "Gold", "email", "hanako@example.com",
				"email_magazine_receive", "N", "sex", 1, "birthday", "19900520", "member_point", 560,
				"member_point_expire_date", "20251231", "home_post", "5300001", "home_prefecture_code", "27",
				"home_prefecture", "Osaka", "home_address1", "4-5-6 Umeda Kita-ku", "home_phone", "0661234567",
				"mobile_phone", "09012345678", "office_name", "Sato Trading", "office_department", "Sales",
				"login_email", "Y");
			AddMember("jiro-pass", false, "member_id", "jiro", "member_name", "Jiro Suzuki", "member_name_kana", "SUZUKI JIRO",
				"join_date", "20220110", "group_id", 1, "group_name", "Regular", "email", "jiro@example.com",
				"email_magazine_receive", "Y", "sex", 0, "member_point", 0, "recommand_member_id", "taro",
				"home_post", "4600001", "home_prefecture_code", "23", "home_prefecture", "Aichi",
				"home_address1", "7-8-9 Sakae Naka-ku", "home_phone", "0521234567", "login_email", "N");
			AddMember("ichiro-pass", true, "member_id", "ichiro", "member_name", "Ichiro Tanaka", "member_name_kana", "TANAKA ICHIRO",
				"join_date", "20191201", "group_id", 1, "group_name", "Regular", "email", "ichiro@example.com",
				"home_post", "0600001", "home_prefecture_code", "01", "home_prefecture", "Hokkaido",
				"home_address1", "1-1 Kita Sapporo", "home_phone", "0111234567", "login_email", "N");
		}

		private static Node Category(string code, string path)
		{
			return Fields("category", "category_code", code, "category_path", path);
		}

		private static Node Item(int id, string name, string isDefault)
		{
			return Fields("item", "item_id", id, "item_name", name, "default", isDefault);
		}

		private void SeedProducts()
		{
			Node shirt = Fields("product", "brand_code", "000000000001", "ubrand_code", "TSHIRT-01",
				"created_date", "20230110100000", "modified_date", "20240301093000", "is_display", "Y", "is_member_only", "N",
				"product_name", "Basic T-shirt", "weight", 200, "price", 2500, "consumption_tax_rate", 10, "point", 25,
				"point_type", 0, "fixed_price", 3000, "purchase_price", 1200, "jancode", "4900000000011", "vendor", "Stub Textiles",
				"origin", "Japan", "is_display_origin", 1, "stock", 40, "is_diplay_stock", 1, "minimum_quantity", 1,
				"maximum_quantity", 10, "search_keyword", "shirt cotton", "product_page_url", "http://127.0.0.1/shop/000000000001");
			shirt.Children.Add(new Node("basic_category", F("category_code", "001001"), F("category_path", "Apparel/T-shirts")));
			shirt.Children.Add(new Node("categories", Category("001", "Apparel"), Category("001001", "Apparel/T-shirts")));
			shirt.Children.Add(new Node("member_group_prices", Fields("member_group_price", "group_id", 2, "group_name", "Gold",
				"price", 2200, "point", 22, "point_type", 0)));
			shirt.Children.Add(new Node("option", F("option_name1", "Size"), F("option_name2", "Color"),
				new Node("option_name1_items", Item(1, "S", "N"), Item(2, "M", "Y"), Item(3, "L", "N")),
				new Node("option_name2_items", Item(1, "White", "Y"), Item(2, "Black", "N")),
				new Node("select_options",
					Fields("select_option", "option_id", "1_1", "option_ubrand_code", "TSHIRT-01-S-WH", "price", 2500, "stock", 10, "jancode", "4900000000111"),
					Fields("select_option", "option_id", "2_1", "option_ubrand_code", "TSHIRT-01-M-WH", "price", 2500, "stock", 20, "jancode", "4900000000121"),
					Fields("select_option", "option_id", "3_2", "option_ubrand_code", "TSHIRT-01-L-BK", "price", 2700, "stock", 10, "jancode", "4900000000132"))));
			Products.Add(shirt);

			Node mug = Fields("product", "brand_code", "000000000002", "ubrand_code", "MUG-01",
				"created_date", "20230520120000", "modified_date", "20240115180000", "is_display", "Y", "is_member_only", "N",
				"product_name", "Name Mug", "weight", 350, "price", 1800, "consumption_tax_rate", 10, "point", 18, "point_type", 0,
				"jancode", "4900000000028", "vendor", "Stub Ceramics", "origin", "Japan", "stock", 25, "minimum_quantity", 1,
				"maximum_quantity", 5, "product_page_url", "http://127.0.0.1/shop/000000000002");
			mug.Children.Add(new Node("basic_category", F("category_code", "002"), F("category_path", "Kitchen")));
			mug.Children.Add(new Node("categories", Category("002", "Kitchen")));
			mug.Children.Add(new Node("name_option_group", F("group_id", 1), F("group_label", "Name print"),
				F("group_description", "Printed on the side"),
				new Node("group_item", F("item_id", 1), F("admin_item_name", "Print name"), F("display_item_name", "Name to print"),
					F("is_required", "Y"),
					Fields("validation", "is_alphabet", "Y", "is_number", "Y", "is_symbol", "N", "is_double_byte", "N"),
					Fields("input_size_setting", "row_maxlength", 12, "maxrow", 1, "maxlength", 12))));
			Products.Add(mug);

			Node cap = Fields("product", "brand_code", "000000000003", "ubrand_code", "CAP-01",
				"created_date", "20231001090000", "modified_date", "20231001090000", "is_display", "N", "is_member_only", "Y",
				"displayable_member_groups", "2", "product_name", "Logo Cap", "weight", 120, "price", 3200,
				"consumption_tax_rate", 10, "point", 32, "point_type", 0, "jancode", "4900000000035", "vendor", "Stub Textiles",
				"origin", "Vietnam", "stock", 0, "minimum_quantity", 1, "maximum_quantity", 3,
				"product_page_url", "http://127.0.0.1/shop/000000000003");
			cap.Children.Add(new Node("basic_category", F("category_code", "001"), F("category_path", "Apparel")));
			cap.Children.Add(new Node("categories", Category("001", "Apparel")));
			cap.Children.Add(new Node("option_group", F("group_code", "OG01"), F("group_name", "Gift wrapping"),
				new Node("group_item", F("option_id", 1), F("option_name", "Wrapping"), F("is_required", "N"),
					Fields("item", "item_id", 1, "item_name", "None", "price_type", 0, "price", 0, "default", "Y"),
					Fields("item", "item_id", 2, "item_name", "Gift box", "price_type", 0, "price", 300, "default", "N"))));
			Products.Add(cap);
		}

		public Node Product(string brandCode)
		{
			return Products.Find(p => p.Get("brand_code") == brandCode);
		}

		private Node OrderCommodity(string brandCode, int amount, string option, string nameOption)
		{
			Node p = Product(brandCode);
			int price = int.Parse(p.Get("price"));
			return new Node("commodity", F("brandcode", brandCode), F("orgcode", p.Get("ubrand_code")), F("name", p.Get("product_name")),
				F("jancode", p.Get("jancode")), F("dcrate", 0), F("price", price), F("point", price / 100 * amount), F("point", 0),
				F("point", 0), F("amount", amount), F("consumption_tax_rate", 10), F("option", option),
				F("orgoptioncode", option == null ? null : p.Get("ubrand_code") + "-OPT"), F("nameoption", nameOption));
		}

		private Node DeliveryCommodity(Node orderCommodity)
		{
			Node c = orderCommodity;
			return new Node("commodity", F("brandcode", c.Get("brandcode")), F("orgcode", c.Get("orgcode")), F("name", c.Get("name")),
				F("price", c.Get("price")), F("point", c.Get("point")), F("amount", c.Get("amount")),
				F("consumption_tax_rate", c.Get("consumption_tax_rate")), F("option", c.Get("option")),
				F("orgoptioncode", c.Get("orgoptioncode")), F("nameoption", c.Get("nameoption")));
		}

		private Node Delivery(int id, Member to, int carriage, Node[] commodities, params Node[] notes)
		{
			Node m = to.Data;
			Node delivery = Fields("delivery", "delivery_id", id, "delivery_order", 0, "delivery_status", 0,
				"name", m.Get("member_name"), "kana", m.Get("member_name_kana"), "tel", m.Get("home_phone"), "zip", m.Get("home_post"),
				"area", m.Get("home_prefecture"), "address", m.Get("home_address1"), "deliverytime", "AM",
				"scheduled_shipping_date", Now().AddDays(2).ToString("yyyyMMdd"));
			delivery.Children.Add(new Node("carriage", A("name", "Standard"), A("price", carriage), A("commission", 0), "Standard parcel",
				new Node("commodity", A("barcode", "CR" + id.ToString("000")), A("name", "Parcel"))));
			Node list = new Node("commodities");
			foreach (Node c in commodities)
				list.Children.Add(DeliveryCommodity(c));
			delivery.Children.Add(list);
			if (notes.Length > 0)
				delivery.Children.Add(new Node("notes", notes));
			return delivery;
		}

		private static Node Note(int number, string title, string text)
		{
			return new Node("note", A("num", number), A("title", title), text);
		}

		/// <summary>An order; its sums are worked out from its line items, one delivery per group of items.</summary>
		private void AddOrder(string number, DateTime date, int status, Member buyer, string payType, string payName,
			int paid, int usePoint, Node[] notes, params object[] deliveries)
		{
			Node m = buyer.Data;
			Node order = Fields("order", "ordernum", number, "date", date.ToString("yyyyMMddHHmmss"), "status", status,
				"repeatsalenum", 0);
			order.Children.Add(new Node("paymethod", A("type", payType), payName));
			order.Children.Add(F("payment_status", paid));
			Node commodities = new Node("commodities");
			Node deliveryList = new Node("deliveries");
			int sum = 0, carriage = 0;
			for (int i = 0; i < deliveries.Length; i += 2)
			{
				Member to = (Member)deliveries[i];
				Node[] items = (Node[])deliveries[i + 1];
				foreach (Node c in items)
				{
					commodities.Children.Add(c);
					sum += int.Parse(c.Get("price")) * int.Parse(c.Get("amount"));
				}
				carriage += 600;
				deliveryList.Children.Add(Delivery(i / 2 + 1, to, 600, items,
					i == 2 ? new[] { Note(1, "Gift message", "Happy birthday") } : new Node[0]));
			}
			int commission = payType == "cod" ? 330 : 0;
			order.Children.Add(new Node("orderdetail", F("sumprice", sum + carriage + commission - usePoint),
				new Node("commission", A("name", payType == "cod" ? "COD fee" : "None"), commission), F("point", sum / 100),
				F("dcprice", 0), F("correction", 0), F("carriage", carriage), F("couponname", ""), F("couponcode", ""),
				F("coupon", 0), F("bulk", 0), F("usepoint", usePoint), F("usepoint", 0), F("usepoint", 0), commodities));
			foreach (Node field in Fields("buyer", "buyer_id", m.Get("member_id"), "buyer_office_name", m.Get("office_name"),
				"buyer_department", m.Get("office_department"), "buyer_name", m.Get("member_name"), "buyer_kana", m.Get("member_name_kana"),
				"buyer_tel", m.Get("home_phone"), "buyer_tel2", m.Get("mobile_phone"), "buyer_email", m.Get("email"),
				"buyer_zip", m.Get("home_post"), "buyer_address", m.Get("home_prefecture") + " " + m.Get("home_address1"),
				"buyer_membergroup_id", m.Get("group_id"), "buyer_membergroup_name", m.Get("group_name")).Children)
				order.Children.Add(field);
			order.Children.Add(deliveryList);
			if (notes.Length > 0)
				order.Children.Add(new Node("notes", notes));
			Orders.Add(order);
		}

		/// <summary>Order dates count back from today, so the default search (the last six months) finds them.</summary>
		private void SeedOrders()
		{
			Member taro = Members[0], hanako = Members[1], jiro = Members[2];
			DateTime today = Now().Date.AddHours(10);
			AddOrder("1001", today.AddDays(-1).AddMinutes(15), 1, taro, "credit", "Credit card", 1, 100,
				new[] { Note(1, "Request", "Please deliver in the morning") },
				taro, new[] { OrderCommodity("000000000001", 2, "Size:M Color:White", null) },
				jiro, new[] { OrderCommodity("000000000002", 1, null, "Name to print:JIRO") });
			AddOrder("1002", today.AddDays(-5), 1, hanako, "cod", "Cash on delivery", 0, 0, new Node[0],
				hanako, new[] { OrderCommodity("000000000003", 1, "Wrapping:Gift box", null) });
			AddOrder("1003", today.AddDays(-12), 0, jiro, "credit", "Credit card", 0, 0, new Node[0],
				jiro, new[] { OrderCommodity("000000000001", 1, "Size:L Color:Black", null) });
			AddOrder("1000", today.AddDays(-240), 1, taro, "bank", "Bank transfer", 1, 0, new Node[0],
				taro, new[] { OrderCommodity("000000000002", 2, null, "Name to print:TARO") });
		}
	}
}
