namespace App.Messaging
{
	/// <summary>
	/// Closes the HTTP connections kept open for a connection (its "connectionid").
	/// </summary>
	internal class CloseConnectionsCommand : CachedQuery
	{
		public string GetDescription()
		{
			return "";
		}

		public void Execute(RequestContext3 context)
		{
			string connectionId = context.GetInputItem().GetValue("connectionid");
			if (!StringUtil.IsNullOrEmpty(connectionId))
			{
				HttpRequester.RemoveCachedConnections(connectionId);
			}
		}
	}
}
