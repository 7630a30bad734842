namespace DataAccess
{
	partial class GuidFactory
	{
		internal static System.Guid CreateGuid(int key1, char key2)
		{
			return System.Guid.NewGuid();
		}
	}
}
