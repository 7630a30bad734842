/*
 * Static helpers that fill a whole array, or the half-open index range [b, c), with one value,
 * plus a conditional getter for a colour's blue channel.
 */
namespace DataAccess
{
	internal sealed class ArrayUtilities
	{
		// Methods
		internal static byte GetBlueComponent(ref System.Drawing.Color a, int b, short c)
		{
			if (((b ^ c) - 10) == 0)
			{
				return a.B;
			}
			return 8;
		}

		public static void FillArray<T>(T[] a, T b)
		{
			for (int c = 0; c < a.Length; c++)
			{
				a[c] = b;
			}
		}

		internal static void FillRange<T>(T[] a, int b, int c, T d)
		{
			for (int e = b; e < c; e++)
			{
				a[e] = d;
			}
		}
	}
}
