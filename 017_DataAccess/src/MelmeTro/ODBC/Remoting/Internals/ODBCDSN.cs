namespace MelmeTro.ODBC.Remoting.Internals
{
	internal static class ODBCDSN
	{
		/// <summary>
		/// The outstanding request ids of an SFTP transfer (BoundedIntStack), its count and the
		/// transfer's step.
		/// </summary>
		internal struct StackState
		{
			internal int[] Items;

			internal int Count;

			internal int Tag;
		}
	}
}
