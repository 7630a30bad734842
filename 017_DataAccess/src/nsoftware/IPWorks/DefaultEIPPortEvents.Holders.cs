namespace nsoftware.IPWorks
{
	public abstract partial class DefaultEIPPortEvents
	{
		/// <summary>
		/// ConnectionPropertiesFile's index of its entries by key.
		/// </summary>
		internal struct PortEventState
		{
			internal MelmeTro.core.j2cs.JavaHashtable<string, int> Entries;
		}
	}
}
