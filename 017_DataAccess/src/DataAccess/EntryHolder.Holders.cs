namespace DataAccess
{
	partial class EntryHolder
	{
		/// <summary>
		/// CertEventSink's state: the chain status left by the last chain event (Dequeued), the
		/// subjects of the root store by name (Table) and whether a listed certificate matched (IsReady).
		/// </summary>
		internal struct HashEntry
		{
			internal int Dequeued;

			internal System.Collections.Hashtable Table;

			internal bool IsReady;
		}
	}
}
