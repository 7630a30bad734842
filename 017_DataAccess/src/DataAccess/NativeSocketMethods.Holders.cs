namespace DataAccess
{
	partial class NativeSocketMethods
	{
		/// <summary>
		/// The running state of a SHA-1 hash (Sha1Algorithm): the low half of the bit count, whether
		/// the state is initialized, and the 80-word message schedule.
		/// </summary>
		internal struct ShaContext
		{
			internal uint bitCountLow;

			internal bool initialized;

			internal uint[] schedule;
		}
	}
}
