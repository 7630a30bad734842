namespace DataAccess
{
	internal partial class PagedResultSet
	{
		internal partial class PageBuffer2
		{
			internal static char MixChars(char c, char key1, int key2)
			{
				return char.ToUpper(c);
			}
		}
	}
}
