namespace DataAccess
{
	internal partial class ConnectionSession4
	{
		/// <summary>
		/// DeflateCompressor's lazy-match limit for each compression level.
		/// </summary>
		internal sealed class StateHolder
		{
			internal int[] Lookup;
		}
	}
}
