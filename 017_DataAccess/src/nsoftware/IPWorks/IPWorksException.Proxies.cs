namespace nsoftware.IPWorks
{
	partial class IPWorksException
	{
		internal static void SetText<T0, T1>(T1 control, T0 text, int key1, char key2) where T0 : class where T1 : System.Windows.Forms.Control
		{
			control.Text = (string)(object)text;
		}
	}
}
