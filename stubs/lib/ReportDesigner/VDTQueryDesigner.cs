// Stand-in for Microsoft.ReportingServices.QueryDesigners.VDTQueryDesigner (the Report Designer's graphical
// query designer base, Microsoft.ReportingServices.QueryDesigners.dll), which can't be had here. The Report
// Designer gives the designer its service provider, the data source's connection and the dataset's command
// (Initialize, the host's way in), then calls InitializeQueryDesigner. QueryDesigner is the designer's
// control, placed on it: a query builder with its toolbar. The base's stored procedure designer has no
// picker here and reports success.

using System;
using System.Windows.Forms;
using Microsoft.DataWarehouse;
using Microsoft.DataWarehouse.Controls;
using Microsoft.ReportingServices.DataProcessing;

namespace Microsoft.ReportingServices.QueryDesigners
{
	public class VDTQueryDesigner : UserControl
	{
		protected IServiceProvider m_serviceProvider;
		protected IDbConnection m_connection;
		protected IDbCommand m_command;
		protected VDTToolBar m_ToolBar;
		private CommandType[] supportedCommandTypes;
		private Control queryDesigner;

		public CommandType[] SupportedCommandTypes
		{
			get { return supportedCommandTypes; }
			set { supportedCommandTypes = value; }
		}

		protected Control QueryDesigner
		{
			get
			{
				if (queryDesigner == null)
				{
					queryDesigner = new QueryBuilderCtlWithToolBar { Dock = DockStyle.Fill };
					Controls.Add(queryDesigner);
				}
				return queryDesigner;
			}
		}

		public void Initialize(IServiceProvider serviceProvider, IDbConnection connection, IDbCommand command)
		{
			m_serviceProvider = serviceProvider;
			m_connection = connection;
			m_command = command;
		}

		public virtual bool InitializeQueryDesigner()
		{
			return false;
		}

		protected bool InitializeStoredProcQueryDesigner()
		{
			return true;
		}
	}
}
