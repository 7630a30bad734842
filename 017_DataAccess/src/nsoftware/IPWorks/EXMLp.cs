namespace nsoftware.IPWorks
{
	internal static class EXMLp
	{
		internal static bool FocusControl<T0>(T0 control, char key1, char key2) where T0 : System.Windows.Forms.Control
		{
			return control.Focus();
		}
	}
}
