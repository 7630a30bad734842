// Stand-in for Microsoft.VSDesigner.Data.VS.DataPreviewDialog (Visual Studio's data designer,
// Microsoft.VSDesigner.dll), which can't be had here: the "Preview Data" dialog that the adapter's and the
// command's designers open with the component. Visual Studio's own dialog is not rebuilt: this plain one fills a
// table through the component's public call (an adapter's Fill, a command's ExecuteReader) and shows its rows, or
// the message of the error that call gives. The designer code reaches it by reflection (see VsConnectionManager).

using System;
using System.Data;
using System.Windows.Forms;

namespace Microsoft.VSDesigner.Data.VS
{
	public class DataPreviewDialog : Form
	{
		public DataPreviewDialog(IServiceProvider serviceProvider, object component)
		{
			Text = "Preview Data";
			Label message = new Label { Dock = DockStyle.Top, AutoSize = true };
			DataGridView grid = new DataGridView { Dock = DockStyle.Fill, ReadOnly = true };
			Button close = new Button { Text = "Close", DialogResult = DialogResult.Cancel, Dock = DockStyle.Bottom };
			Controls.Add(grid);
			Controls.Add(message);
			Controls.Add(close);
			CancelButton = close;

			DataSet data = new DataSet();
			try
			{
				IDataAdapter adapter = component as IDataAdapter;
				if (adapter != null)
				{
					adapter.Fill(data);
				}
				else
				{
					using (IDataReader reader = ((IDbCommand)component).ExecuteReader())
					{
						data.Load(reader, LoadOption.OverwriteChanges, "Table");
					}
				}
				grid.DataSource = data.Tables[0];
			}
			catch (Exception e)
			{
				message.Text = e.Message;
			}
		}
	}
}
