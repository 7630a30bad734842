using EvdeFen.Sql;

namespace MelmeTro.core
{
	/// <summary>
	/// The context that answers the sys_ metadata tables for the connection's column listing and the
	/// query preparer: 015's MetadataDataAccess, its twin (column layouts by table name, SELECT with
	/// criteria values, pattern filtering), over the same connection, a ConnectionBase.
	/// </summary>
	internal partial class MetadataQueryContext : App.Messaging.MetadataDataAccess
	{
		/// <summary>
		/// The connection whose metadata the context answers for.
		/// </summary>
		private EvdeFenConnection _db;

		public MetadataQueryContext(EvdeFenConnection db) : base(db)
		{
			_db = db;
		}
	}
}
