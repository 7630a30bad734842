/*
 * Derives from getdirname, registers a resource resolver in its static constructor, and offers a
 * conditional tooltip setter.
 */
using System.Data.SqlClient;
using System.Data.Odbc;

namespace MelmeTro.Formatters
{
	public class directory : getdirname
	{

		public directory() : base()
		{
		}

		static directory()
		{
			DataAccess.QueryNormalizer2.RegisterResourceResolver();
		}

		internal static void SetToolTipText<TControl, TToolTip, TText>(TToolTip toolTip, TControl control, TText text, char keyA, char keyB) where TControl : System.Windows.Forms.Control where TToolTip : System.Windows.Forms.ToolTip where TText : class
		{
			// Sets the tooltip only when keyA XOR keyB equals '`' (96).
			if ((keyA ^ keyB) - '`' == 0)
			{
				toolTip.SetToolTip(control, (string)(object)text);
			}
		}
	}
}
