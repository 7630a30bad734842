namespace DataAccess
{
	/// <summary>
	/// The HTTP/2 continuation frame ArrayListSerializer stands in the left-out ArrayListSerializer.cs;
	/// its text proxy, which the IMAP and FTP line readers call, stays here.
	/// </summary>
	internal sealed class ArrayListSerializer
	{
		internal static System.Text.StringBuilder Remove<T0>(T0 builder, int startIndex, int length, char key1, int key2) where T0 : class
		{
			return ((System.Text.StringBuilder)(object)builder).Remove(startIndex, length);
		}
	}
}
