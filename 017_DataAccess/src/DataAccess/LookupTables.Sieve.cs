namespace DataAccess
{
	/// <summary>
	/// The state of PrimeGenerator's sieve: the small primes (IndexTable), the window's marks
	/// (FlagTable) and the start (PrimaryHandle) and end (SecondaryHandle) of the range.
	/// </summary>
	internal partial class LookupTables
	{
		internal int[] IndexTable;
		internal bool[] FlagTable;
		internal BigNumber PrimaryHandle;
		internal BigNumber SecondaryHandle;
	}
}
