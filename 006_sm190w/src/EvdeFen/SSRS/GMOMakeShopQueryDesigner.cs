using System.Xml.Serialization;
using System.Xml.Schema;
using Microsoft.DataWarehouse.Controls;
using Microsoft.ReportingServices.DataProcessing;
using Microsoft.ReportingServices.QueryDesigners;
using Microsoft.DataWarehouse.Design;

namespace EvdeFen.SSRS
{
	internal class GMOMakeShopQueryDesigner : VDTQueryDesigner
	{
		//
		// Initialize a designer.
		// Declare which command types are supported.
		//
		public GMOMakeShopQueryDesigner()
		{
			// Exactly two types are offered; any other command type makes InitializeQueryDesigner
			// return false.
			CommandType[] supportedCommandTypes = new CommandType[2];
			supportedCommandTypes[0] = CommandType.Text;
			supportedCommandTypes[1] = CommandType.StoredProcedure;		
			SupportedCommandTypes = supportedCommandTypes;
		}			
		//
		// Initialize the appropriate query designer based upon command type.
		//		
		public override bool InitializeQueryDesigner()
		{
			
			// if no command object was passed, just return "false".
			if(null == m_command)
				return false;
			
			// Text uses the local builder, StoredProcedure the base designer.
			CommandType type = m_command.CommandType;
			//
			// If CommandType is Text, call the Text query designer initializer.
			// 
			if(type == CommandType.Text)
				return InitQueryDesigner();
			//
			// If CommandType is StoredProc, call the Stored Procedure designer initializer defined in the base class.	
			// 
			else if(type == CommandType.StoredProcedure)			
				return base.InitializeStoredProcQueryDesigner();
			else
				return false;
		}
		
		//
		// This function initializes our query designer.
		// This will be called if the user wants to create a pure Text query
		//			
		private bool InitQueryDesigner()
		{
			// The cast yields null if the designer control is another type, and the next line
			// would then throw NullReferenceException.
			QueryBuilderCtlWithToolBar q = this.QueryDesigner as QueryBuilderCtlWithToolBar;
			q.ServiceProvider = m_serviceProvider;
			q.ConnString = m_connection.ConnectionString;
			q.InitDml = m_command.CommandText;
			q.CommandTimeOut = m_command.CommandTimeout;
			// This invariant name picks the provider the query builder uses for the connection
			// string above.
			q.ProviderInvariantName = "System.Data.CData.GMOMakeShop";
			
			// The toolbar is created only after the builder initializes, so a failed start leaves
			// m_ToolBar unchanged and reports false.
			if (q.InitQueryBuilder())
			{
				m_ToolBar = new VDTToolBar(q.OleCommandTarget);
				return true;
			}
			return false;
		}	
	}

}
