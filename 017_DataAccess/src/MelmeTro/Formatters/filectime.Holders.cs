namespace MelmeTro.Formatters
{
	public partial class filectime
	{
		/// <summary>
		/// The registry, logger and statement of a daemon data source.
		/// </summary>
		internal sealed class Ⴀ
		{
			internal global::DataAccess.DataSourceRegistry Ⴗ;
			internal MelmeTro.core.IDaemonLogger Ⴍ;
			internal global::DataAccess.DataStatement boz;
		}
	}
}
