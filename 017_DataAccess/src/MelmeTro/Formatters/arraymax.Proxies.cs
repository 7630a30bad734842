namespace MelmeTro.Formatters
{
	partial class arraymax
	{
		internal static System.Drawing.Color GetDisabledColor(char key1, char key2)
		{
			return System.Drawing.SystemColors.GrayText;
		}
	}
}
