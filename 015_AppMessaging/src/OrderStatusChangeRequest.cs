using EvdeFen.Sql;

namespace App.Messaging
{
	//Handle the Order Status change stored proc call
	internal class OrderStatusChangeRequest : CachedQuery, EventSource
	{
		private DataRow2 item;
		private RequestContext3 context;

		public string GetDescription()
		{
			return null;
		}

		/// <summary>
		/// Changes an order's status by posting the shop id, orders access code, command and order
		/// number; the outcome is reported as Status, the output the script declares.
		/// </summary>
		public void Execute(RequestContext3 context)
		{
			this.context = context;
			item = context.CreateItem();
			StringUtil.CopyAttributes(context.GetInputItem(), item, false);
			TableRegistry.Initialize();
			// The endpoint path is looked up by operation name under the API base url.
			string url = TableRegistry.GetBaseUrl((ConnectionBase)context.GetContextAttribute("connection")) + TableRegistry.Endpoints.Get("orderstatuschange");
			string ordersAccessCode = item.GetValue("ordersaccesscode");
			if (StringUtil.IsNullOrEmpty(ordersAccessCode))
			{
				throw ErrorMessages4.CreateWithArgs("500", "{0} connection property is required.", new object[] { StringUtil.FormatPropertyName("ordersaccesscode") });
			}
			KeyValueMap<string, FilterCriterion> fields = new KeyValueMap<string, FilterCriterion>();
			fields.Add("shopid", new FilterCriterion("shopid", item.GetValue("shopid"), ComparisonType.EQUAL, null));
			fields.Add("token", new FilterCriterion("token", ordersAccessCode, ComparisonType.EQUAL, null));
			fields.Add("cmd", new FilterCriterion("cmd", item.GetValue("cmd"), ComparisonType.EQUAL, null));
			// The status is always sent as "0", whatever the caller passes.
			fields.Add("status", new FilterCriterion("OrderStatus", "0", ComparisonType.EQUAL, null));
			fields.Add("ordernum", new FilterCriterion("OrderNumber", item.GetValue("OrderNumber"), ComparisonType.EQUAL, null));
			// The cancel reason and delivery id are sent only when they are non-empty; the reason is
			// posted under the form name "result".
			if (!StringUtil.IsNullOrEmpty(item.GetValue("CancelReason")))
			{
				fields.Add("result", new FilterCriterion("CancelReason", item.GetValue("CancelReason"), ComparisonType.EQUAL, null));
			}
			if (!StringUtil.IsNullOrEmpty(item.GetValue("DeliveryId")))
			{
				fields.Add("deliveryid", new FilterCriterion("DeliveryId", item.GetValue("DeliveryId"), ComparisonType.EQUAL, null));
			}
			string postData = MakeShopOAuthConnection.BuildQueryString(fields);
			ApiResponseRequest executor = new ApiResponseRequest();
			item.SetAttributeValue("requesttype", "post");
			item.SetAttributeValue("postData", postData);
			item.SetAttributeValue("url", url);
			// API errors are swallowed; only a reply row reports Status.
			try
			{
				context.CallWithCallback(executor, item, this);
			}
			catch (MirorelException)
			{
			}
		}

		public void AddRow(DataRow2 row)
		{
			// Success is read from the response_code field rather than the HTTP status.
			// The name is lower-case: reading the XML reply made the work item case-sensitive, and
			// the result columns are looked up by lower-case name.
			if (StringUtil.EqualsIgnoreCase(context.GetWorkItem().GetValue("response_code"), "200"))
			{
				context.SetField("status", "True");
			}
			else
			{
				context.SetField("status", "False");
			}
			context.PushResults();
		}
	}
}
