namespace DataAccess
{
	partial class SubstringHelper
	{
		internal static string Substring(System.Text.StringBuilder builder, int startIndex, int length, char key1, int key2)
		{
			return builder.ToString(startIndex, length);
		}
	}
}
