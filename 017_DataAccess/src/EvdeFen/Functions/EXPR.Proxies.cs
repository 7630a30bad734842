namespace EvdeFen.Functions
{
	partial class EXPR
	{
		internal static System.IO.FileStream OpenFile<T0>(T0 path, System.IO.FileMode mode, System.IO.FileAccess access, System.IO.FileShare share, int key1, int key2) where T0 : class
		{
			return new System.IO.FileStream((string)(object)path, mode, access, share);
		}

		internal static System.IO.FileStream OpenFileStream<T0>(T0 path, System.IO.FileMode mode, System.IO.FileAccess access, System.IO.FileShare share, int key1, int key2) where T0 : class
		{
			return new System.IO.FileStream((string)(object)path, mode, access, share);
		}
	}
}
