namespace MelmeTro.Formatters
{
	partial class rfind
	{
		internal static System.IO.FileStream CreateFile<T0>(T0 path, char key1, char key2) where T0 : class
		{
			return System.IO.File.Create((string)(object)path);
		}
	}
}
