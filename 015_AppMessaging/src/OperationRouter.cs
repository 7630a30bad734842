/*
 * Routes a stored-procedure call to the matching request handler, passing the configured request
 * item. The operationName value is compared case-insensitively, and an unknown name runs nothing
 * and produces no rows.
 */
namespace App.Messaging
{
	//Stored procedure processor
	internal class OperationRouter: MakeShopOAuthConnection, CachedQuery
	{
		public void Execute(RequestContext3 context)
		{
			Configure(context);
			string operation = context.GetValue("operationName");
			if (StringUtil.EqualsIgnoreCase(operation, "orderstatuschange"))
			{
				// The names are distinct, so at most one branch matches even where no return
				// follows.
				context.CallWithItem(new OrderStatusChangeRequest(), requestItem);
			}
			if (StringUtil.EqualsIgnoreCase(operation, "deliverystatuschange"))
			{
				context.CallWithItem(new DeliveryStatusChangeRequest(), requestItem);
			}
			if (StringUtil.EqualsIgnoreCase(operation, "memberauthenticationconfirm"))
			{
				context.CallWithItem(new MemberAuthenticationConfirmRequest(), requestItem);
				return;
			}
			if (StringUtil.EqualsIgnoreCase(operation, "productuploadoperations"))
			{
				context.CallWithItem(new ProductUploadOperationsRequest(), requestItem);
				return;
			}
		}

		public string GetDescription()
		{
			return "";
		}
	}
}
