namespace MelmeTro.Formatters
{
	partial class tostring
	{
		internal static int Max(int a, int b, int key1, char key2)
		{
			return System.Math.Max(a, b);
		}

		internal static int ToUInt(int a, int b, int key1, char key2)
		{
			return System.Math.Max(a, b);
		}
	}
}
