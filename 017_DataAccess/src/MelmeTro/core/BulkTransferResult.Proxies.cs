namespace MelmeTro.core
{
	partial class BulkTransferResult
	{
		internal static System.Globalization.CultureInfo GetInvariantCulture(char key1, char key2)
		{
			return System.Globalization.CultureInfo.InvariantCulture;
		}
	}
}
