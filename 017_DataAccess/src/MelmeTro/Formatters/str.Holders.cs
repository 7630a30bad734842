namespace MelmeTro.Formatters
{
	partial class str
	{
		/// <summary>
		/// AesCipherBase's buffered transform state: the cipher it works for and the input left
		/// over from the last call (assigned in place).
		/// </summary>
		internal struct TransformState
		{
			internal global::DataAccess.AesCipherBase Owner;
			internal byte[] Remainder;
		}
	}
}
