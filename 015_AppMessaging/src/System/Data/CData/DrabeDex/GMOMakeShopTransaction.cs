/*
 * Tracks one pending transaction on a connection. The open flag is set at construction, and the
 * first Commit or Rollback forwards to the connection and clears it. A second call throws, and
 * disposing while still pending rolls back.
 */
using System;
using System.Data;
using System.Data.CData;
using App.Messaging;

namespace System.Data.CData.DrabeDex {
  /// <summary>
  /// GMOMakeShop implementation of a DbTransaction.
  /// </summary>
  public class GMOMakeShopTransaction : System.Data.Common.DbTransaction {
    private GMOMakeShopConnection connection;
    private bool open;
    /// <summary>
    /// Only stored and reported here; Commit and Rollback do not pass it to the connection.
    /// </summary>
    private IsolationLevel isolationLevel;

    public GMOMakeShopTransaction(GMOMakeShopConnection connection) : this(connection, IsolationLevel.ReadCommitted) {}

    public GMOMakeShopTransaction(GMOMakeShopConnection connection, IsolationLevel isolationLevel) {
      this.connection = connection;
      this.open = true;
      this.isolationLevel = isolationLevel;
    }

    public override IsolationLevel IsolationLevel {      get { return isolationLevel; }    }

    public override void Commit() {
			if(!open) {
				throw new InvalidOperationException(ErrorFactory2.FormatMessage("Transaction has already been committed or is not pending", new object[] { }));
			}
			if(connection!=null) {
				connection.CommitTransaction();
			}
			// Cleared only after the connection call, so if CommitTransaction throws, the
			// transaction stays pending and can still be rolled back.
			open = false;
    }

    public override void Rollback() {
			if(!open) {
				throw new InvalidOperationException(ErrorFactory2.FormatMessage("Transaction has already been committed or is not pending", new object[] { }));
			}
			if(connection!=null) {
				connection.RollbackTransaction();
			}
			open = false;
    }

    protected override System.Data.Common.DbConnection DbConnection {      get { return connection; }    }
    public GMOMakeShopConnection Connection {      get { return connection; }    }

    protected override void Dispose(bool disposing) {
      // Checking open first keeps Dispose after Commit or Rollback from throwing. With a null
      // connection nothing is rolled back and the flag stays set.
      if (disposing && open) {
        if (Connection != null) {
          this.Rollback();
        }
      }
    }
  }

}
