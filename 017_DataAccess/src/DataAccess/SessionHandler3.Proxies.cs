namespace DataAccess
{
	partial class SessionHandler3
	{
		internal static bool IsSurrogateSequence(char high, char low, int key1, char key2)
		{
			return char.IsSurrogatePair(high, low);
		}
	}
}
