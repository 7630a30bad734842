namespace MelmeTro.Formatters
{
	partial class round
	{
		internal static void SetState<T0>(T0 control, bool value, char key1, char key2) where T0 : System.Windows.Forms.Control
		{
			control.Visible = value;
		}
	}
}
