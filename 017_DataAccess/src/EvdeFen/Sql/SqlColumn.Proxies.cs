namespace EvdeFen.Sql
{
	partial class SqlColumn
	{
		internal static void SetDialogTitle<T0, T1>(T1 dialog, T0 title, int key1, int key2) where T0 : class where T1 : System.Windows.Forms.FileDialog
		{
			dialog.Title = (string)(object)title;
		}
	}
}
