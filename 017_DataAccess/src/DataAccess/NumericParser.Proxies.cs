namespace DataAccess
{
	partial class NumericParser
	{
		internal static int FindLastIndex(string text, char value, int startIndex, char key1, int key2)
		{
			return text.LastIndexOf(value, startIndex);
		}
	}
}
