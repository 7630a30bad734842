/*
 * Holds one static check, c, which always returns false.
 */
namespace so190b
{
	internal static class oRX
	{
		public static bool c()
		{
			bool flag = false;
			return flag;
		}
	}
}
