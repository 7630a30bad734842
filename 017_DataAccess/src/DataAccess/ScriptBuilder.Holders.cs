namespace DataAccess
{
	partial class ScriptBuilder
	{
		/// <summary>
		/// InputDialog's Cancel button.
		/// </summary>
		internal sealed class ButtonHolder
		{
			internal System.Windows.Forms.Button OkButton;
		}
	}
}
