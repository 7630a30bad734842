namespace MelmeTro.Formatters
{
	partial class getfilesize
	{
		/// <summary>
		/// The MySQL session an ItemExportTask (the field list's column lister) reads its charset
		/// from (assigned in place).
		/// </summary>
		internal struct SessionHolder
		{
			internal global::DataAccess.SessionConnectorBase Session;
		}
	}
}
