/*
 * Sends a POST request that changes an order's delivery status and reports success as one result
 * row. Execute copies the input item's attributes into a new work item and checks that an orders
 * access code is present. It then turns the item's values into form fields and stores the url,
 * post data and request type on the item. Last, it hands the item and an ApiResponseRequest to
 * context.QueryItems.
 */
using EvdeFen.Sql;

namespace App.Messaging
{
	//Handle the Delivery Status change stored proc call
	internal class DeliveryStatusChangeRequest: CachedQuery
	{
		/// <summary>
		/// Replaced by each Execute call, and only Execute reads or writes it.
		/// </summary>
		private DataRow2 item;

		public string GetDescription()
		{
			return null;
		}

		public void Execute(RequestContext3 context)
		{
			item = context.CreateItem();
			// The fields below are read from this copy, and the request attributes set later go on
			// the work item rather than on the input item.
			StringUtil.CopyAttributes(context.GetInputItem(), item, false);
			TableRegistry.Initialize();
			// The request URL is the connection's base URL with the endpoint path registered as
			// deliverystatuschange appended.
			string queryedAccessCode = TableRegistry.GetBaseUrl((ConnectionBase)context.GetContextAttribute("connection")) + TableRegistry.Endpoints.Get("deliverystatuschange");
			string ordersAccessCode = item.GetValue("ordersaccesscode");
			// An empty or missing access code ends the call with a 500 error before any request is
			// built.
			if (StringUtil.IsNullOrEmpty(ordersAccessCode))
			{
				throw ErrorMessages4.CreateWithArgs("500", "{0} connection property is required.", new object[] { ((object) StringUtil.FormatPropertyName("ordersaccesscode")) });
			}
			// Keys are the outgoing field names, and several differ from the criterion's own name,
			// such as send_mail for SendMail and ordernum for OrderNumber.
			KeyValueMap<string, FilterCriterion> propertiesCollection = new KeyValueMap<string, FilterCriterion>();
			propertiesCollection.Add("shopid", new FilterCriterion("shopid", item.GetValue("shopid"), ComparisonType.EQUAL, (ColumnInfo)null));
			propertiesCollection.Add("token", new FilterCriterion("token", ordersAccessCode, ComparisonType.EQUAL, (ColumnInfo)null));
			propertiesCollection.Add("cmd", new FilterCriterion("cmd", item.GetValue("cmd"), ComparisonType.EQUAL, (ColumnInfo)null));
			propertiesCollection.Add("send_mail", new FilterCriterion("SendMail", "1", ComparisonType.EQUAL, (ColumnInfo)null));
			propertiesCollection.Add("ordernum", new FilterCriterion("OrderNumber", item.GetValue("OrderNumber"), ComparisonType.EQUAL, (ColumnInfo)null));
			propertiesCollection.Add("deliveryid", new FilterCriterion("DeliveryId", item.GetValue("DeliveryId"), ComparisonType.EQUAL, (ColumnInfo)null));
			propertiesCollection.Add("status", new FilterCriterion("DeliveryStatus", item.GetValue("DeliveryStatus"), ComparisonType.EQUAL, (ColumnInfo)null));
			// Carrier, DeliveryNumber and CancelReason are sent only when non-empty, and
			// CancelReason goes out under the key result.
			if (!StringUtil.IsNullOrEmpty(item.GetValue("Carrier")))
			{
				propertiesCollection.Add("carrier", new FilterCriterion("Carrier", item.GetValue("Carrier"), ComparisonType.EQUAL, (ColumnInfo)null));
			}
			if (!StringUtil.IsNullOrEmpty(item.GetValue("DeliveryNumber")))
			{
				propertiesCollection.Add("deliverynum", new FilterCriterion("DeliveryNumber", item.GetValue("DeliveryNumber"), ComparisonType.EQUAL, (ColumnInfo)null));
			}
			if (!StringUtil.IsNullOrEmpty(item.GetValue("CancelReason")))
			{
				propertiesCollection.Add("result", new FilterCriterion("CancelReason", item.GetValue("CancelReason"), ComparisonType.EQUAL, (ColumnInfo)null));
			}
			string postData = MakeShopOAuthConnection.BuildQueryString(propertiesCollection);
			ApiResponseRequest executeQueryer = new ApiResponseRequest();
			item.SetAttributeValue("requesttype", "post");
			item.SetAttributeValue("postData", postData);
			item.SetAttributeValue("url", queryedAccessCode);
			// The reply rows are taken, not pushed: the procedure returns the one status row below.
			context.QueryItems(executeQueryer, item);

			// Success is reported whenever QueryItems returns without throwing.
			// The name is lower-case: reading the XML reply made the work item case-sensitive, and
			// the result columns are looked up by lower-case name.
			context.SetField("status", "true");
			context.PushResults();
		}
	}
}
