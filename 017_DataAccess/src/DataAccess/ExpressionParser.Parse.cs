namespace DataAccess
{
	internal sealed partial class ExpressionParser
	{
		/// <summary>
		/// Builds the handler of a script element once (017's twin of 015's
		/// OperationFactory.CreateOperation): the operation whose keyword names the element becomes
		/// the element's tag, and a parent that binds its children is told of it. An element of an
		/// unknown keyword is refused.
		/// </summary>
		internal static object Parse(TreeNode node)
		{
			if (node.tag != null)
			{
				return null;
			}
			string name = node.GetKeyText();
			object handler;
			if (FeedParser.Defaults.IsExcludedName(name))
			{
				handler = new FeedParser(node);
			}
			else if (ConnectionSettings.Defaults.IsExcludedName(name))
			{
				handler = new ConnectionSettings(node);
			}
			else if (ConnectionSettings2.Defaults.IsExcludedName(name))
			{
				handler = new ConnectionSettings2(node);
			}
			else if (ConnectionConfig.Defaults2.IsExcludedName(name))
			{
				handler = new ConnectionConfig(node);
			}
			else if (ConfigReader.SharedInfo.IsExcludedName(name))
			{
				handler = new ConfigReader(node);
			}
			else if (SessionHandler.DefaultContext.IsExcludedName(name))
			{
				handler = new SessionHandler(node);
			}
			else if (StatementRunner.Defaults.IsExcludedName(name))
			{
				handler = new StatementRunner(node);
			}
			else if (ResponseBuilder.Settings.IsExcludedName(name))
			{
				handler = new ResponseBuilder(node);
			}
			else if (ResultRowProcessor.DefaultSettings.IsExcludedName(name))
			{
				handler = new ResultRowProcessor(node);
			}
			else if (FeedRenderer.Config.IsExcludedName(name))
			{
				handler = new FeedRenderer(node);
			}
			else if (QueryNode3.DefaultContext.IsExcludedName(name))
			{
				handler = new QueryNode3(node);
			}
			else if (ReportNode.Factory.IsExcludedName(name))
			{
				handler = new ReportNode(node);
			}
			else if (PartNode.Descriptor.IsExcludedName(name))
			{
				handler = new PartNode(node);
			}
			else
			{
				throw new QueryException(null, node.GetLabel(), node);
			}
			node.tag = handler;
			if (node.GetParent() != null && node.GetParent().tag is IChannelBinder)
			{
				((IChannelBinder)node.GetParent().tag).BindChannel(node);
			}
			return handler;
		}
	}
}
