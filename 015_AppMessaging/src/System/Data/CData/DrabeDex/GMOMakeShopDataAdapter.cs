using System;
using System.Data;
using System.Data.Common;
using System.Data.CData.DrabeDex;
using App.Messaging;

namespace System.Data.CData.DrabeDex {
  /// <summary>
  /// Represents a set of data commands and connection to a GMO MakeShop database
  /// </summary>
  [ToolboxItem("System.Data.CData.GMOMakeShop.GMOMakeShopDataAdapterToolboxItem, System.Data.CData.GMOMakeShop.Designer, Version=19.0.0.0, Culture=neutral, PublicKeyToken=cdc168f89cffe9cf"), Designer("System.Data.CData.GMOMakeShop.GMOMakeShopDataAdapterDesigner, System.Data.CData.GMOMakeShop.Designer, Version=19.0.0.0, Culture=neutral, PublicKeyToken=cdc168f89cffe9cf")]
  public class GMOMakeShopDataAdapter : BatchingDataAdapter, IDbDataAdapter {
    private GMOMakeShopCommand selectCommand;
    private GMOMakeShopCommand insertCommand;
    private GMOMakeShopCommand updateCommand;
    private GMOMakeShopCommand deleteCommand;

		/// <summary>
		/// Gets or sets information about the data adapter.
		/// </summary>
    public string About {
			// The setter ignores assignments so the property can show in designers without being
			// changeable.
			get { return "CData CoreCLR Provider for GMO MakeShop 2019J [Build 7040]"; }
      set { }
    }


		/// <summary>
		/// Create a new provider data adapter.
		/// </summary>
		public GMOMakeShopDataAdapter() {}

		/// <summary>
		/// Create a new provider data adapter with the provided SELECT command.
		/// </summary>
    public GMOMakeShopDataAdapter(GMOMakeShopCommand command) {
			this.selectCommand = command;
    }

    /// <summary>
    /// Constructs a GMOMakeShopDataAdapter with the specified SQL command text and connection.
    /// </summary>
    public GMOMakeShopDataAdapter(string commandText, GMOMakeShopConnection connection) {
      selectCommand = new GMOMakeShopCommand(commandText, connection);
    }

    /// <summary>
    /// Constructs a GMOMakeShopDataAdapter with the specified SQL command text and connection string.
    /// </summary>
    public GMOMakeShopDataAdapter(string commandText, string connectionString) {
      // The adapter creates this connection itself from the string; it keeps no separate reference
      // to it.
      selectCommand = new GMOMakeShopCommand(commandText, new GMOMakeShopConnection(connectionString));
    }

    #region Properties
		/// <summary>
		/// Gets or sets the number of rows processed in each batch of an update operation.
		/// </summary>
		public override int UpdateBatchSize {
			// Batch size is stored by the base class rather than in a field here.
			get { return GetBatchSize(); }
			set { SetBatchSize(value); }
		}

		/// <summary>
    /// Gets or sets a command used to SELECT a set of records from the data source.
    /// </summary>
    public GMOMakeShopCommand SelectCommand {
      get { return selectCommand; }
      set { selectCommand = value; }
    }
    /// <summary>
    /// Gets or sets a SQL statement used to SELECT a set of records from the data source.
    /// </summary>
    IDbCommand IDbDataAdapter.SelectCommand {
      get { return selectCommand; }
      // The cast throws InvalidCastException if a command of another provider is assigned.
      set { selectCommand = (GMOMakeShopCommand)value; }
    }
    /// <summary>
    /// Gets or sets a command used to INSERT new records into the data source.
    /// </summary>
    public GMOMakeShopCommand InsertCommand {
      get { return insertCommand; }
      set { insertCommand = value; }
    }
    /// <summary>
    /// Gets or sets a SQL statement used to INSERT new records into the data source.
    /// </summary>
    IDbCommand IDbDataAdapter.InsertCommand {
      get { return insertCommand; }
      set { insertCommand = (GMOMakeShopCommand)value; }
    }
    /// <summary>
    /// Gets or sets a command used to UPDATE records in the data source.
    /// </summary>
    public GMOMakeShopCommand UpdateCommand {
      get { return updateCommand; }
      set { updateCommand = value; }
    }
    /// <summary>
    /// Gets or sets a SQL statement used to UPDATE records in the data source.
    /// </summary>
    IDbCommand IDbDataAdapter.UpdateCommand {
      get { return updateCommand; }
      set { updateCommand = (GMOMakeShopCommand)value; }
    }
    /// <summary>
    /// Gets or sets a command used to DELETE records in the data source.
    /// </summary>
    public GMOMakeShopCommand DeleteCommand {
      get { return deleteCommand; }
      set { deleteCommand = value; }
    }
    /// <summary>
    /// Gets or sets a SQL statement used to DELETE records in the data source.
    /// </summary>
    IDbCommand IDbDataAdapter.DeleteCommand {
      get { return deleteCommand; }
      set { deleteCommand = (GMOMakeShopCommand)value; }
    }

    /// <summary>
    /// The event keys are crossed: RowUpdating uses EventRowUpdating and RowUpdated uses
    /// EventRowUpdated, and each On method reads the same key its event adds to, so handlers reach
    /// the matching raise.
    /// </summary>
    private static readonly object EventRowUpdated = new object();
		/// <summary>
		/// Called while an update command is executing on the data source.
		/// </summary>
		public new event RowUpdatingEventHandler RowUpdating {
			add { Events.AddHandler(EventRowUpdating, value); }
			remove { Events.RemoveHandler(EventRowUpdating, value); }
		}

    private static readonly object EventRowUpdating = new object();
		/// <summary>
		/// Called after an update command has executed on the data source.
		/// </summary>
		public new event RowUpdatedEventHandler RowUpdated {
			add { Events.AddHandler(EventRowUpdated, value); }
			remove { Events.RemoveHandler(EventRowUpdated, value); }
		}
		#endregion

    /// <summary>
    /// Returns a new instance of the provider's class that implements the RowUpdatedEventArgs class.
    /// </summary>
    protected override RowUpdatedEventArgs CreateRowUpdatedEvent(DataRow dataRow, IDbCommand command, StatementType statementType, DataTableMapping tableMapping) {
      return new TemplateRowUpdatedEventArgs(dataRow, command, statementType, tableMapping);
    }

    /// <summary>
    /// Returns a new instance of the provider's class that implements the RowUpdatingEventArgs class.
    /// </summary>
    protected override RowUpdatingEventArgs CreateRowUpdatingEvent(DataRow dataRow, IDbCommand command, StatementType statementType, DataTableMapping tableMapping) {
      return new TemplateRowUpdatingEventArgs(dataRow, command, statementType, tableMapping);
    }

    /// <summary>
    /// Raises the RowUpdating event.
    /// </summary>
    protected override void OnRowUpdating(RowUpdatingEventArgs value) {
			RowUpdatingEventHandler handler = (RowUpdatingEventHandler)Events[EventRowUpdating];
			// No handler or null arguments means the event is silently not raised.
			if ((null != handler) && (null != value)) {
				handler(this, value);
			}
    }

    /// <summary>
    /// Raises the RowUpdated event.
    /// </summary>
    protected override void OnRowUpdated(RowUpdatedEventArgs value) {
			RowUpdatedEventHandler handler = (RowUpdatedEventHandler)Events[EventRowUpdated];
			if ((null != handler) && (null != value)) {
				handler(this, value);
			}
    }

    /// <summary>
    /// The first non-null connection wins, checked in select, insert, update, delete order; null
    /// when no command has one.
    /// </summary>
    protected override PooledConnection2 GetConnection() {
			if((selectCommand!=null) && (selectCommand.Connection!=null)) {
				return selectCommand.Connection;
			}
			if((insertCommand!=null) && (insertCommand.Connection!=null)) {
				return insertCommand.Connection;
			}
			if((updateCommand!=null) && (updateCommand.Connection!=null)) {
				return updateCommand.Connection;
			}
			if((deleteCommand!=null) && (deleteCommand.Connection!=null)) {
				return deleteCommand.Connection;
			}
			return null;
    }
  }
}
