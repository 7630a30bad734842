namespace DataAccess
{
	partial class BufferedRecordWriter
	{
		internal static double CalculateValue(double x, double y, char key1, int key2)
		{
			return System.Math.Pow(x, y);
		}
	}
}
