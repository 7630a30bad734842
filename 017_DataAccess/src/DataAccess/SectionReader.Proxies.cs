namespace DataAccess
{
	partial class SectionReader
	{
		internal static System.Reflection.Assembly ResolveAssembly(int key1, char key2)
		{
			return System.Reflection.Assembly.GetExecutingAssembly();
		}
	}
}
