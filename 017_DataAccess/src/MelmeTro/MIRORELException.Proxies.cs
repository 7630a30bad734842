namespace MelmeTro
{
	partial class MIRORELException
	{
		internal static System.Windows.Forms.ListView.ListViewItemCollection GetListItems<T0>(T0 list, int key1, char key2) where T0 : System.Windows.Forms.ListView
		{
			return list.Items;
		}
	}
}
