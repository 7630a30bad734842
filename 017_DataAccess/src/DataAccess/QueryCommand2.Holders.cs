namespace DataAccess
{
	/// <summary>
	/// The outer type of a holder; QueryCommand2 itself exists nowhere (the decoders name it as a type key).
	/// </summary>
	internal partial class QueryCommand2
	{
		/// <summary>
		/// The write position and active flag of a ByteAccumulator.
		/// </summary>
		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto)]
		internal struct StateFlags
		{
			internal int Depth;
			internal bool IsActive;
		}
	}
}
