namespace DataAccess
{
	partial class TextDecodingFilter
	{
		internal static string ConvertFromCodePoint(int codePoint, char key1, int key2)
		{
			return char.ConvertFromUtf32(codePoint);
		}
	}
}
