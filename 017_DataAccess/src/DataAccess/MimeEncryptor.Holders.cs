using EvdeFen.Sql;

namespace DataAccess
{
	/// <summary>
	/// The outer type of a holder; MimeEncryptor itself exists nowhere.
	/// </summary>
	internal partial class MimeEncryptor
	{
		/// <summary>
		/// The table matcher a TableCollectingVisitor hands on to its sub-visitors.
		/// </summary>
		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto)]
		internal struct MatchHolder
		{
			internal ITableMatch TableMatch;
		}
	}
}
