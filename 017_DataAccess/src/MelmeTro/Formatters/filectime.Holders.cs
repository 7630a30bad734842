namespace MelmeTro.Formatters
{
	public partial class filectime
	{
		/// <summary>
		/// The registry, logger and statement of a daemon data source.
		/// </summary>
		internal sealed class DaemonDataSourceState
		{
			internal global::DataAccess.DataSourceRegistry Registry;
			internal MelmeTro.core.IDaemonLogger Logger;
			internal global::DataAccess.DataStatement Statement;
		}
	}
}
