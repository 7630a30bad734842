/*
 * Sets up a Reporting Services query designer by command type: text commands get a query builder
 * control fed with the connection string, command text and timeout, while stored-procedure
 * commands go to the base class's setup. Initialization returns false when no command is set, the
 * type is unsupported, or the builder fails.
 */
namespace EvdeFen.SSRS {
    using Microsoft.DataWarehouse;
    using Microsoft.DataWarehouse.Controls;
    using Microsoft.ReportingServices.DataProcessing;
    using Microsoft.ReportingServices.QueryDesigners;
    using Microsoft.VisualStudio.OLE.Interop;

    public class GMOMakeShopQueryDesigner : VDTQueryDesigner {
        
        internal static int[] CommandTypeCodes;

        public GMOMakeShopQueryDesigner()
        {
            // These two types match the switch cases in InitializeQueryDesigner.
            base.SupportedCommandTypes = new[] { CommandType.Text, CommandType.StoredProcedure };
        }

        public override bool InitializeQueryDesigner()
        {
            // Without a command there is no type to pick a setup from.
            if (m_command == null)
                return false;
            switch (m_command.CommandType)
            {
                case CommandType.Text:
                    return this.InitQueryDesigner();
                case CommandType.StoredProcedure:
                    return this.InitializeStoredProcQueryDesigner();
                default:
                    return false;
            }
        }

        private bool InitQueryDesigner()
        {
            var queryBuilderCtlWithToolBar = (object)QueryDesigner as QueryBuilderCtlWithToolBar;
            queryBuilderCtlWithToolBar.ServiceProvider = m_serviceProvider;
            queryBuilderCtlWithToolBar.ConnString = m_connection.ConnectionString;
            queryBuilderCtlWithToolBar.InitDml = m_command.CommandText;
            queryBuilderCtlWithToolBar.CommandTimeOut = m_command.CommandTimeout;
            queryBuilderCtlWithToolBar.ProviderInvariantName = "System.Data.CData.GMOMakeShop";

            if (queryBuilderCtlWithToolBar.InitQueryBuilder())
            {
                // The toolbar is built from the builder's OLE command target, and only after the
                // builder initialized.
                m_ToolBar = new VDTToolBar(queryBuilderCtlWithToolBar.OleCommandTarget);
                return true;
            }
            return false;
        }
    }
}
