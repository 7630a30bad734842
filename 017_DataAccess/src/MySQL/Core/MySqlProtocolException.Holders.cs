namespace MySQL.Core
{
	internal partial class MySqlProtocolException
	{
		/// <summary>
		/// The formula resolver CachedResultStatement prepares its query with.
		/// </summary>
		internal sealed class StatementContext
		{
			internal MelmeTro.core.IFormulaResolver Resolver;
		}
	}
}
