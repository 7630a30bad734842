namespace MelmeTro.Formatters
{
	partial class nchar
	{
		internal static System.IO.FileStream OpenRead<T0>(T0 path, char key1, int key2) where T0 : class
		{
			return System.IO.File.OpenRead((string)(object)path);
		}
	}
}
