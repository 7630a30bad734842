namespace MelmeTro.Formatters
{
	partial class isdigit
	{
		internal static void Pause(int milliseconds, int key1, char key2)
		{
			System.Threading.Thread.Sleep(milliseconds);
		}
	}
}
