using EvdeFen.Sql;

namespace App.Messaging
{
	//Handle the Member Authentication Confirm stored proc call
	internal class MemberAuthenticationConfirmRequest : CachedQuery, EventSource
	{
		private DataRow2 item;
		private RequestContext3 context;

		public string GetDescription()
		{
			return null;
		}

		/// <summary>
		/// Confirms a member login by posting shop id, authentication code, member id and password;
		/// the outcome is a single Success row.
		/// </summary>
		public void Execute(RequestContext3 context)
		{
			this.context = context;
			item = context.CreateItem();
			StringUtil.CopyAttributes(context.GetInputItem(), item, false);
			TableRegistry.Initialize();
			// The endpoint path is looked up by operation name under the API base url.
			string url = TableRegistry.GetBaseUrl((ConnectionBase)context.GetContextAttribute("connection")) + TableRegistry.Endpoints.Get("memberauthenticationconfirm");
			string authenticationCode = item.GetValue("memberauthenticationcode");
			// The member authentication code is required; an empty value fails before any request is
			// sent.
			if (StringUtil.IsNullOrEmpty(authenticationCode))
			{
				throw ErrorMessages4.CreateWithArgs("500", "{0} connection property is required.", new object[] { StringUtil.FormatPropertyName("memberauthenticationcode") });
			}
			// The map keys are the posted form names; the criterion names are the connection property
			// names they came from.
			KeyValueMap<string, FilterCriterion> fields = new KeyValueMap<string, FilterCriterion>();
			fields.Add("shop_id", new FilterCriterion("shopid", item.GetValue("shopid"), ComparisonType.EQUAL, null));
			fields.Add("token", new FilterCriterion("token", authenticationCode, ComparisonType.EQUAL, null));
			fields.Add("member_id", new FilterCriterion("MemberId", item.GetValue("MemberId"), ComparisonType.EQUAL, null));
			fields.Add("password", new FilterCriterion("MemberPassword", item.GetValue("MemberPassword"), ComparisonType.EQUAL, null));
			string postData = MakeShopOAuthConnection.BuildQueryString(fields);
			ApiResponseRequest executor = new ApiResponseRequest();
			item.SetAttributeValue("callingoperation", "memberauthenticationconfirm");
			item.SetAttributeValue("requesttype", "post");
			item.SetAttributeValue("postData", postData);
			item.SetAttributeValue("url", url);
			// API errors are swallowed; only a reply row reports Success.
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
			// Success depends only on a status code of 200, not on the rest of the reply.
			// The name is lower-case: reading the XML reply made the work item case-sensitive, and
			// the result columns are looked up by lower-case name.
			if (StringUtil.EqualsIgnoreCase(context.GetWorkItem().GetValue("statuscode"), "200"))
			{
				context.SetField("success", "True");
			}
			else
			{
				context.SetField("success", "False");
			}
			context.PushResults();
		}
	}
}
