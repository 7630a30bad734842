namespace MelmeTro.Formatters
{
	partial class tobool
	{
		internal static System.DateTime GetDateTime<T0>(T0 reader, int ordinal, int key1, char key2) where T0 : System.Data.Common.DbDataReader
		{
			return reader.GetDateTime(ordinal);
		}

		internal static void SetItemSelected<T0>(T0 item, bool value, char key1, int key2) where T0 : System.Windows.Forms.ListViewItem
		{
			item.Selected = value;
		}

		internal static void FreeMemory(System.IntPtr memory, int key1, int key2)
		{
			System.Runtime.InteropServices.Marshal.FreeHGlobal(memory);
		}

		internal static void FreeBuffer(System.IntPtr memory, int key1, int key2)
		{
			System.Runtime.InteropServices.Marshal.FreeHGlobal(memory);
		}
	}
}
