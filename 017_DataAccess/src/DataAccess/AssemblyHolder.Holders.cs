namespace DataAccess
{
	partial class AssemblyHolder
	{
		/// <summary>
		/// The 52-word IDEA key schedule of the encrypting transform CipherTransform3 (a struct:
		/// its user fills it unconstructed).
		/// </summary>
		internal struct BufferHolder
		{
			internal ushort[] Words;
		}
	}
}
