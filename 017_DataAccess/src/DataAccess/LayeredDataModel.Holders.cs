namespace DataAccess
{
	partial class LayeredDataModel
	{
		/// <summary>
		/// PasswordEncoder's salt and init vector (assigned in place).
		/// </summary>
		internal struct Slot
		{
			internal string Label;
			internal byte[] Payload;
		}
	}
}
