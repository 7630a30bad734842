namespace DataAccess
{
	internal static class ArchiveResourceLoader
	{

		internal static int FormatVersionPart<T0>(T0 version, int key1, int key2) where T0 : class
		{
			return ((System.Version)(object)version).Minor;
		}
	}
}
