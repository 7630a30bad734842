// Stand-in for Microsoft.DataWarehouse.Controls.QueryBuilderCtlWithToolBar (the Report Designer's query
// builder control, Microsoft.DataWarehouse.dll), which can't be had here. It is given the provider's invariant
// name, the connection string, the query text and timeout; InitQueryBuilder succeeds once a provider and a
// connection string are given, and the control then routes its toolbar's commands to itself. The query text
// stands in an editable text box, which keeps the user's edits.

using System;
using System.Windows.Forms;
using Microsoft.VisualStudio.OLE.Interop;

namespace Microsoft.DataWarehouse.Controls
{
	public class QueryBuilderCtlWithToolBar : UserControl, IOleCommandTarget
	{
		private IOleCommandTarget oleCommandTarget;
		private TextBox query = new TextBox { Multiline = true, ScrollBars = ScrollBars.Vertical, Dock = DockStyle.Fill };

		public QueryBuilderCtlWithToolBar()
		{
			Controls.Add(query);
		}

		public IServiceProvider ServiceProvider { get; set; }

		public string ConnString { get; set; }

		public string InitDml
		{
			get { return query.Text; }
			set { query.Text = value; }
		}

		public int CommandTimeOut { get; set; }

		public string ProviderInvariantName { get; set; }

		public IOleCommandTarget OleCommandTarget
		{
			get { return oleCommandTarget; }
		}

		public bool InitQueryBuilder()
		{
			if (string.IsNullOrEmpty(ProviderInvariantName) || string.IsNullOrEmpty(ConnString))
			{
				return false;
			}
			oleCommandTarget = this;
			return true;
		}
	}
}
