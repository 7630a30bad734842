namespace App.Messaging
{
	internal class GMOMakeShopTestConnection : SimpleGetRequestBase
	{
		/// <summary>
		/// Checks the connection by posting a member search with the members access code; the
		/// response repeats under result_data.
		/// </summary>
		public override void BuildRequest()
		{
			requestType = "post";
			repeatElementXPath = "result_data";
			url = lastError + TableRegistry.AccessCodeMap.Get("membersaccesscode");
			requestItem.SetAttributeValue("callingoperation", "testconnection");
			requestItem.SetAttributeValue("postdata", "shop_id=" + requestItem.GetValue("shopid") + "&auth_code=" + requestItem.GetValue("membersaccesscode") + "&process=search");
		}
	}
}
