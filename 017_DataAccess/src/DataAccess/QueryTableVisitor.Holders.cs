namespace DataAccess
{
	internal sealed partial class QueryTableVisitor
	{
		/// <summary>
		/// The session, data source and depth a DaemonMetadataProvider answers its listings with.
		/// </summary>
		internal sealed class DataSourceClosure
		{
			internal SessionSelector metadataInfo;

			internal MelmeTro.core.DaemonDataSource dataSource;

			internal int depth;
		}
	}
}
