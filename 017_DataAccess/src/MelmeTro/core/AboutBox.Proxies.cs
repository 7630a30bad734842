namespace MelmeTro.core
{
	partial class AboutBox
	{
		internal static string GetBaseDirectory(int key1, char key2)
		{
			return System.AppDomain.CurrentDomain.BaseDirectory;
		}

		internal static string DecodeString(int key1, char key2)
		{
			return System.AppDomain.CurrentDomain.BaseDirectory;
		}
	}
}
