/*
 * Keeps a database's name, driver name, connection string and data source in one context object,
 * and leaves granting, checking and listing user privileges to subclasses.
 */
namespace MelmeTro.core
{
    public abstract class DbInfoBase
    {
		//For subclasses
		protected DbInfoBase(string database, string driverName, string connStr)
		{
		    // The context field initializer has already run here, so context exists; each argument
		    // lands in the slot that its matching getter below reads back.
		    this.context.ConnectionName = database as string;
		    this.context.DatabaseName = driverName as string;
		    this.context.UserName = (string)connStr;
		}
		public string GetName() { return this.context.ConnectionName as string; }
		public string GetDriverName() { return this.context.DatabaseName as string; }
		public string GetConnStr() { return this.context.UserName as string; }
		public void SetDataSource(DaemonDataSource dataSource) { this.context.DataSource = dataSource as DaemonDataSource; }
		public DaemonDataSource GetDataSource() { object dataSource = this.context.DataSource; return (DaemonDataSource)dataSource; }
		//For implementation
		public abstract void Grant(string user, int privilege);
		/// <summary>
		/// Each privilege operation takes either an int or a Privileges value.
		/// </summary>
		public abstract void Grant(string user, Privileges privilege);
		public abstract bool Authorized(string user, int privilege);
		public abstract bool Authorized(string user, Privileges privilege);
		public abstract string[] ListUsers();
		private readonly EvdeFen.Functions.LEAST.DataSourceContext context = new EvdeFen.Functions.LEAST.DataSourceContext();
    }

}
