// Stand-in for Microsoft.VSDesigner.Data.VS.SchemaGeneratorDialog (Visual Studio's data designer,
// Microsoft.VSDesigner.dll), which can't be had here: the "Generate DataSet" dialog that a data adapter's designer
// opens. Visual Studio's own dialog is not rebuilt: this plain one, made with the designer's service provider,
// opens and closes with OK or Cancel. The designer code reaches it by reflection (see VsConnectionManager).

using System;
using System.Windows.Forms;

namespace Microsoft.VSDesigner.Data.VS
{
	public class SchemaGeneratorDialog : Form
	{
		public SchemaGeneratorDialog(IServiceProvider serviceProvider)
		{
			Text = "Generate DataSet";
			Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
			Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Dock = DockStyle.Bottom };
			Controls.Add(ok);
			Controls.Add(cancel);
			AcceptButton = ok;
			CancelButton = cancel;
		}
	}
}
