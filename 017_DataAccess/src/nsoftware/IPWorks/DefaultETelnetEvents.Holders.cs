namespace nsoftware.IPWorks
{
	public abstract partial class DefaultETelnetEvents
	{
		/// <summary>
		/// Poly1305's state: the clamped key r (FirstTable) and the accumulator h (SecondTable).
		/// </summary>
		internal sealed class LookupTables
		{
			internal uint[] FirstTable;
			internal uint[] SecondTable;
		}
	}
}
