namespace MelmeTro.Formatters
{
	partial class getfilesize
	{
		internal static void SetItemFocused<T0>(T0 item, bool value, int key1, char key2) where T0 : System.Windows.Forms.ListViewItem
		{
			item.Focused = value;
		}
	}
}
