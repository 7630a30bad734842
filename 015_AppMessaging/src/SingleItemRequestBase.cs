namespace App.Messaging
{
	//Base class for retrieving processing module information (metadata)
	internal abstract class SingleItemRequestBase: MakeShopOAuthConnection, CachedQuery, EventSource, IReadHandler
	{
		public abstract void BuildRequest();
		public abstract void AddRow(DataRow2 row);
		public abstract void ApplyResult();
		//Inital function for retrieving processing module information
		public virtual void Execute(RequestContext3 context)
		{
			PrepareGet(context);
			Execute();
			ApplyResult();
		}
		//Iniatilize variables for retrieving processing module information
		public virtual void PrepareGet(RequestContext3 context)
		{
			Configure(context);
			requestType = "get";
			repeatElementXPath = "/";
		}
		/// <summary>
		/// Sends nothing by itself, so BuildRequest has to make the call.
		/// </summary>
		public virtual void Execute()
		{
			BuildRequest();
		}
		public string GetDescription()
		{
			return null;
		}
	}
}
