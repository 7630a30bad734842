namespace MelmeTro.Formatters
{
	/// <summary>
	/// Returns the creation time of the file named by the value (App.Messaging.GetFileCTimeFormatter).
	/// </summary>
	public class filectime : MIRORELFormatter
	{
		public string Format(string[] values, string[] parameters)
		{
			return new App.Messaging.GetFileCTimeFormatter().GetValue(values, parameters);
		}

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
