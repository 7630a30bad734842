namespace DataAccess
{
	partial class TableBuilder
	{
		internal static int ComputeSlot(int a, int b, int key1, char key2)
		{
			return System.Math.Min(a, b);
		}
	}
}
