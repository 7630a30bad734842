namespace DataAccess
{
	partial class TextItem
	{
		internal static System.Windows.Forms.TabControl.TabPageCollection GetTabPages<T0>(T0 tabs, char key1, int key2) where T0 : System.Windows.Forms.TabControl
		{
			return tabs.TabPages;
		}
	}
}
