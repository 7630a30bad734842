/*
 * Runs a single GET on the root path. PrepareGet configures the connection, then ExecuteGet lets
 * the subclass build the request, copies the repeat path, request type and url onto the request
 * item and queries the responder with it, without passing a row handler.
 */
namespace App.Messaging
{
	//Base handler for retrieving metadata
	internal abstract class SimpleGetRequestBase: MakeShopOAuthConnection, CachedQuery
	{
		public abstract void BuildRequest();
		public virtual void Execute(RequestContext3 context)
		{
			PrepareGet(context);
			ExecuteGet();
		}
		public virtual void PrepareGet(RequestContext3 context)
		{
			Configure(context);
			repeatElementXPath = "/";
			requestType = "get";
		}
		public virtual void ExecuteGet()
		{
			BuildRequest();
			requestItem.SetAttributeValue("repeatelementxpath", repeatElementXPath);
			requestItem.SetAttributeValue("requesttype", requestType);
			requestItem.SetAttributeValue("url", url);
			request.QueryItems((CachedQuery)responder, requestItem);
		}
		public string GetDescription()
		{
			return "";
		}
	}
}
