namespace DataAccess
{
	internal partial class KeyEnvelope
	{
		/// <summary>
		/// The state of a group of the in-memory grouping (execmodel.GroupValue): whether it is still
		/// active and the key it was built under.
		/// </summary>
		internal sealed class GroupState
		{
			internal bool IsActive;

			internal execmodel.ISortedKey Key;
		}
	}
}
